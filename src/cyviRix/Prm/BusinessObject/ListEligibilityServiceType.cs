/*
 * Wraps one data row as an eligibility service type keyed by EligibilityServiceTypeUid, with four
 * independent boolean columns exposed through the EntityObject Get and Set helpers;
 * ListEligibilityServiceTypeFactory binds ObjectFactory to this type for lookup and creation
 * within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "EligibilityServiceTypeUid")]
    public partial class ListEligibilityServiceType : EntityObject
    {
        public ListEligibilityServiceType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid EligibilityServiceTypeUid { get => Get<Guid>(); set => Set(value); }
        public bool Copay { get => Get<bool>(); set => Set(value); }
        public bool SpecialtyCopay { get => Get<bool>(); set => Set(value); }
        public bool OtherCopay { get => Get<bool>(); set => Set(value); }
        public bool EligibilityStatus { get => Get<bool>(); set => Set(value); }
    }

    public class ListEligibilityServiceTypeFactory : ObjectFactory<ListEligibilityServiceType>
    {
        public ListEligibilityServiceTypeFactory(ObjectContext context) : base(context) { }
    }
}
