/*
 * Wraps one data row as an eligibility status keyed by EligibilityStatusUid, carrying its ANSICode
 * text column; the paired factory binds ObjectFactory to this type so callers can find and create
 * such rows in an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "EligibilityStatusUid")]
    public partial class ListEligibilityStatus : EntityObject
    {
        public ListEligibilityStatus(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid EligibilityStatusUid { get => Get<Guid>(); set => Set(value); }
        public string ANSICode { get => Get<string>(); set => Set(value); }
    }

    public class ListEligibilityStatusFactory : ObjectFactory<ListEligibilityStatus>
    {
        public ListEligibilityStatusFactory(ObjectContext context) : base(context) { }
    }
}
