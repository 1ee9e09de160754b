using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider who co-signs a visit note (e.g. the supervising provider), with the signature
    /// used and the date of the co-signature (null while it is not co-signed).
    /// </summary>
    public partial class VisitCosigner : EntityObject
    {
        public VisitCosigner(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitCosignerUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderSignatureUid { get => Get<Guid>(); set => Set(value); }
        public DateTime? CosignedDate { get => Get<DateTime?>(); set => Set(value); }

        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public ProviderSignature ProviderSignature => GetRelated<ProviderSignature>("ProviderSignatureUid");
    }

    public class VisitCosignerFactory : ObjectFactory<VisitCosigner>
    {
        public VisitCosignerFactory(ObjectContext context) : base(context) { }
    }
}
