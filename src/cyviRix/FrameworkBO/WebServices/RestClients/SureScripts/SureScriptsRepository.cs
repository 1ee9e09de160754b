using System;
using System.Net.Http;
using System.Text;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.WebServices.RestClients.SureScripts
{
    /// <summary>
    /// The Surescripts REST calls of the practice.
    /// </summary>
    public static class SureScriptsRepository
    {
        /// <summary>
        /// Posts an SPO initiation request (XML) to the address of the Specialty Patient Onboarding
        /// transmission configuration and returns the body of Surescripts' answer. Throws when no
        /// address is configured or the address cannot be reached.
        /// </summary>
        public static string PostInitiateEnrollment(ObjectContext context, string request)
        {
            TransmissionConfiguration configuration = new TransmissionConfigurationFactory(context)
                .FindObject(SystemGuid.TransmissionConfigurationSpecialtyPatientOnboard);
            if (configuration == null || string.IsNullOrWhiteSpace(configuration.Url))
            {
                throw new InvalidOperationException("No Surescripts address is configured for Specialty Patient Onboarding.");
            }

            using (var httpClient = new HttpClient())
            {
                var content = new StringContent(request, Encoding.UTF8, "application/xml");
                HttpResponseMessage response = httpClient.PostAsync(configuration.Url, content).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
