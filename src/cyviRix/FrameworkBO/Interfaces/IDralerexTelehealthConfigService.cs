/*
 * Reads and stores telehealth configuration through an ObjectContext: whether telehealth is
 * licensed, the license count, license availability for a provider, the client id, the server URL
 * and the API key. The API key is the only value with both a save and a get method.
 */
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDralerexTelehealthConfigService
    {
        bool IsTelehealthLicensed(ObjectContext objectContext);

        int GetTelehealthLicenseCount(ObjectContext oc);

        bool IsLicenseAvailable(ObjectContext oc, Guid CurrentProviderUid);

        string GetSalesforceClientId(ObjectContext objectContext);

        string GetTelehealthServerUrl(ObjectContext objectContext);

        void SaveTelehealthApiKey(ObjectContext objectContext, string apiKey);

        string GetTelehealthApiKey(ObjectContext objectContext);
    }
}
