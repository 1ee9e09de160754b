/*
 * Holds one responsible party's identity, address, contact and update details for sending to EKOS,
 * tied to a patient through RemotePatientID. Guarantor derives from this class without changes.
 * Any member added or renamed here therefore also changes the guarantor embedded in each
 * EKOSSuperbill.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A responsible party (person or corporation) as published to the EKOS Guarantors resource.
    /// </summary>
    public class EKOSGuarantor : CommonBase
    {
        public string RemoteGuarantorID { get; set; }

        public string RemotePatientID { get; set; }

        public bool Active { get; set; }

        public string Relation { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string Address { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Telephone { get; set; }

        public string PhoneTypeName { get; set; }

        /// <summary>
        /// Null when the birth date is unknown; an unset value stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? DOB { get; set; }

        public string Gender { get; set; }

        public string SSN { get; set; }

        public string Email { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }
    }
}
