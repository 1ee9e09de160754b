using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A change request message, held in the Message table.
    /// </summary>
    [Entity(TableName = "Message", PrimaryKey = "MessageUid")]
    public partial class Message_Electronic_Rx_Change_Request : Message
    {
        public Message_Electronic_Rx_Change_Request(DataRow row, ObjectContext context) : base(row, context) { }
    }
}
