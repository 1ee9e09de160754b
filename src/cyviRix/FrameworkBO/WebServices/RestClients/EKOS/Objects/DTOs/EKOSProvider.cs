/*
 * Describes one provider's name, NPI, taxonomy, tax id and payer ids for EKOS, plus five free
 * name/value slots for further identifiers. Smaller sets of the same identity members recur in
 * Provider, the provider of a posting, and ReferringProvider, the referrer of a claim.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A provider as published to the EKOS Providers resource, with up to five further ids.
    /// </summary>
    public class EKOSProvider : CommonBase
    {
        public string RemoteProviderID { get; set; }

        public bool Active { get; set; }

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
        /// Each IDnName labels the IDnValue with the same n, so the two are read as a pair; for
        /// example, ID2Name names the kind of id whose number is in ID2Value.
        /// </summary>
        public string ID1Name { get; set; }

        public string ID1Value { get; set; }

        public string ID2Name { get; set; }

        public string ID2Value { get; set; }

        public string ID3Name { get; set; }

        public string ID3Value { get; set; }

        public string ID4Name { get; set; }

        public string ID4Value { get; set; }

        public string ID5Name { get; set; }

        public string ID5Value { get; set; }

        /// <summary>
        /// Null when the revision is not known.
        /// </summary>
        public int? RemoteRevisionNumber { get; set; }

        public DateTime? RemoteCreatedOn { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }
    }
}
