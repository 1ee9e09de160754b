using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "HistoryGroupUid")]
    public partial class ListHistoryGroup : EntityObject
    {
        public ListHistoryGroup(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid HistoryGroupUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        /// <summary>The name the practice gave the group, when it renamed it.</summary>
        public string CustomName { get => Get<string>(); set => Set(value); }

        /// <summary>The name shown for the group: CustomName when set, else Name.</summary>
        public string EffectiveName => string.IsNullOrWhiteSpace(CustomName) ? Name : CustomName;
    }

    public class ListHistoryGroupFactory : ObjectFactory<ListHistoryGroup>
    {
        public ListHistoryGroupFactory(ObjectContext context) : base(context) { }
    }
}
