/*
 * Identifies the referring provider of one EKOSSuperbill, held in its Referringprovider member. It
 * has the members of Provider plus Taxonomy, and its own id is RemoteReferringProviderID rather
 * than RemoteProviderID.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// The referring provider of a claim.
    /// </summary>
    public class ReferringProvider : CommonBase
    {
        public string RemoteReferringProviderID { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string NPI { get; set; }

        public string Taxonomy { get; set; }

        public string TaxID { get; set; }

        public string MedicaidID { get; set; }

        public string MedicareID { get; set; }

        public string BCBSID { get; set; }

        /// <summary>
        /// As in EKOSProvider, ID1Name names the kind of id held in ID1Value.
        /// </summary>
        public string ID1Name { get; set; }

        public string ID1Value { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }
    }
}
