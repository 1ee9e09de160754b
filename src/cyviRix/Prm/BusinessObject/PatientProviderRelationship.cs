using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider's relationship to a patient made in a visit; IsReferredTo marks the providers the
    /// patient is referred to (the recipients of referral letters and clinical summaries).
    /// </summary>
    public partial class PatientProviderRelationship : EntityObject
    {
        public PatientProviderRelationship(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientProviderRelationshipUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public bool IsReferredTo { get => Get<bool>(); set => Set(value); }
        public string Reason { get => Get<string>(); set => Set(value); }

        public Provider Provider => GetRelated<Provider>("ProviderUid");
    }

    public class PatientProviderRelationshipFactory : ObjectFactory<PatientProviderRelationship>
    {
        public PatientProviderRelationshipFactory(ObjectContext context) : base(context) { }
    }
}
