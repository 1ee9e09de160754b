/*
 * Wraps one data row keyed by HMRuleUid with a Name column, both reached through the EntityObject
 * Get and Set helpers; the paired factory binds ObjectFactory to this type for lookup and
 * creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A health maintenance rule.
    /// </summary>
    [Entity(PrimaryKey = "HMRuleUid")]
    public partial class ListHMRule : EntityObject
    {
        public ListHMRule(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid HMRuleUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListHMRuleFactory : ObjectFactory<ListHMRule>
    {
        public ListHMRuleFactory(ObjectContext context) : base(context) { }
    }
}
