using System.Data;
using Neo.Core;
using Neo.Framework;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A refill request message: a Message row whose MessageXML holds the refill requests.
    /// </summary>
    [Entity(TableName = "Message", PrimaryKey = "MessageUid")]
    public partial class Message_Rx_Refill_Request : Message
    {
        private RxRefillData messageDataXML;

        public Message_Rx_Refill_Request(DataRow row, ObjectContext context) : base(row, context) { }

        public RxRefillData MessageDataXML => messageDataXML ?? (messageDataXML = new RxRefillData(this, "MessageXML"));
    }
}
