using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A prior authorization request message, held in the Message table.
    /// </summary>
    [Entity(TableName = "Message", PrimaryKey = "MessageUid")]
    public partial class Message_Electronic_Prior_Authorization_Info_Request : Message
    {
        public Message_Electronic_Prior_Authorization_Info_Request(DataRow row, ObjectContext context) : base(row, context) { }
    }
}
