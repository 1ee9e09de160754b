using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A finding description of a physical-exam symptom: for whom it applies (an empty gender or age
    /// group means everyone), whether it is a default finding or hidden, and its clinic centers' and
    /// providers' overrides.
    /// </summary>
    public partial class PEDescription : EntityObject
    {
        public PEDescription(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PEDescriptionUid { get => Get<Guid>(); set => Set(value); }
        public Guid PESymptomUid { get => Get<Guid>(); set => Set(value); }
        public Guid AgeGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid GenderUid { get => Get<Guid>(); set => Set(value); }
        public bool DefaultFlag { get => Get<bool>(); set => Set(value); }
        public bool Hide { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public string ClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string ProviderOverride { get => Get<string>(); set => Set(value); }
    }

    public class PEDescriptionFactory : ObjectFactory<PEDescription>
    {
        public PEDescriptionFactory(ObjectContext context) : base(context) { }
    }
}
