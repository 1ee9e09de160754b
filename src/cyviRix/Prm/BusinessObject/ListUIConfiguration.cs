/*
 * Entity wrapper over a DataRow for a UI configuration, keyed by UIConfigurationUid. It holds a
 * name, a text Data payload with an int DataTypeId beside it, an Inactive flag and a last modified
 * time.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "UIConfigurationUid")]
    public partial class ListUIConfiguration : EntityObject
    {
        public ListUIConfiguration(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid UIConfigurationUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }
        public int DataTypeId { get => Get<int>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Nothing in this class updates this value when Data or any other property is set. Any
        /// caller that changes the row sets it itself.
        /// </summary>
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
    }

    public class ListUIConfigurationFactory : ObjectFactory<ListUIConfiguration>
    {
        public ListUIConfigurationFactory(ObjectContext context) : base(context) { }
    }
}
