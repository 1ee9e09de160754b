using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.Medication;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Rx
{
    /// <summary>
    /// The prescription writer's prescriber list and SIG dates.
    /// </summary>
    public class SigwriterService : ISigwriterService
    {
        /// <summary>
        /// Active providers (provider role) licensed for the EMR, where medications are written,
        /// ordered by last and first name.
        /// </summary>
        public List<Provider> GetAuthorizedPrescriberList(ObjectContext objectContext, SigWriterType type)
        {
            return new ProviderFactory(objectContext)
                .Find("ProviderRoleID = {0}", (short)Provider.ProviderRoleIDs.Provider)
                .Where(p => !p.Inactive && ((Provider.ProviderLicenses)p.ProviderLicense & Provider.ProviderLicenses.EMR) != 0)
                .OrderBy(p => p.Person == null ? null : p.Person.LastName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(p => p.Person == null ? null : p.Person.FirstName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The SIG stops at the end of the given day's date.
        /// </summary>
        public void SetEndDate(MedicationSIG medicationSIG, DateTime endDate)
        {
            medicationSIG.OverallStopDate = endDate.Date;
        }
    }
}
