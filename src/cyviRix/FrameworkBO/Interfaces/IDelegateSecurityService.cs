/*
 * Declares provider permission checks. The base interface tests whether a provider, or a provider
 * license, counts as an EMR provider. The derived interface asks whether such a provider may
 * create prescriptions or orders, or complete notes.
 */
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDelegateSecurityServiceBase
    {
        bool IsEmrProvider(Provider provider);
        bool IsEmrProviderLicense(ProviderBase.ProviderLicenses providerLicense);
    }
    public interface IDelegateSecurityService : IDelegateSecurityServiceBase
    {
        bool CanCreatePrescriptionAsEmrProvider(Provider provider);
        bool CanCreateOrderAsEmrProvider(Provider provider);
        bool CanCompleteNoteAsEmrProvider(ObjectContext context, Guid providerUid);
    }
}
