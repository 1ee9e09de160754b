/*
 * Wraps one data row as a message urgency keyed by MessageUrgencyUid, with display data (Name,
 * DisplayOrder, an int Color and an HTMLColor string) plus ExternalID and an Inactive flag; the
 * paired factory binds ObjectFactory to this type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "MessageUrgencyUid")]
    public partial class ListMessageUrgency : EntityObject
    {
        public ListMessageUrgency(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid MessageUrgencyUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Color and HTMLColor are separate columns; setting one leaves the other as it was.
        /// </summary>
        public int Color { get => Get<int>(); set => Set(value); }
        public string HTMLColor { get => Get<string>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListMessageUrgencyFactory : ObjectFactory<ListMessageUrgency>
    {
        public ListMessageUrgencyFactory(ObjectContext context) : base(context) { }
    }
}
