using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// One category of a CMS-HCC risk model year: its value (the community factor) and its place
    /// in a hierarchy. Categories sharing a RuleName form a hierarchy in which only the present
    /// category with the lowest RuleRank counts.
    /// </summary>
    [Entity(PrimaryKey = "HCCModelCategoryUid")]
    public partial class ListHCCModelCategory : EntityObject
    {
        public ListHCCModelCategory(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid HCCModelCategoryUid { get => Get<Guid>(); set => Set(value); }
        public int ModelYear { get => Get<int>(); set => Set(value); }
        public string Version { get => Get<string>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
        public string Category { get => Get<string>(); set => Set(value); }
        public string CategoryName { get => Get<string>(); set => Set(value); }
        public decimal Value { get => Get<decimal>(); set => Set(value); }
        public string RuleName { get => Get<string>(); set => Set(value); }
        public int RuleRank { get => Get<int>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListHCCModelCategoryFactory : ObjectFactory<ListHCCModelCategory>
    {
        public ListHCCModelCategoryFactory(ObjectContext context) : base(context) { }
    }
}
