/*
 * Carries one patient's demographics, contact details, balance and revision data to EKOS, with the
 * patient's notes and insurance policies as nested lists. Each Note and Policy derives from
 * CommonBase, so each carries its own MessageID besides the patient's.
 */
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A patient as published to the EKOS Patients resource, with notes and policies.
    /// </summary>
    public class EKOSPatient : CommonBase
    {
        public string RemotePatientID { get; set; }

        public string MRN { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public DateTime? DOB { get; set; }

        public string Gender { get; set; }

        public string SSN { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Phone { get; set; }

        public string PhoneTypeName { get; set; }

        public string OfficialEmail { get; set; }

        public string PersonalEmail { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Nullable, so an unknown balance (null) stays distinct from a balance of zero.
        /// </summary>
        public double? UnappliedBalance { get; set; }

        /// <summary>
        /// Null when the remote revision is unknown; like RemoteCreatedOn and RemoteUpdatedOn
        /// below, it has no default value in this class.
        /// </summary>
        public int? RemoteRevisionNumber { get; set; }

        public DateTime? RemoteCreatedOn { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }

        public List<Note> Notes { get; set; }

        public List<Policy> Policies { get; set; }
    }
}
