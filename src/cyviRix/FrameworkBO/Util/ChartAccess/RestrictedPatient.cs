using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Util.ChartAccess
{
    /// <summary>
    /// The chart-access restrictions that apply to one patient for the current user: whether the
    /// whole chart is restricted, and which of the patient's visits are.
    /// Passed to content sources (Navigate) and to the remote sync-task call.
    /// </summary>
    [Serializable]
    public class RestrictedPatient
    {
        public RestrictedPatient()
        {
            RestrictedVisitUids = new List<Guid>();
            RestrictedPatientHistoryUids = new List<Guid>();
        }

        public RestrictedPatient(Guid patientUid, bool isRestrictedPatient)
            : this()
        {
            PatientUid = patientUid;
            IsRestrictedPatient = isRestrictedPatient;
        }

        public Guid PatientUid { get; set; }

        /// <summary>True when the whole chart of the patient is restricted.</summary>
        public bool IsRestrictedPatient { get; set; }

        public List<Guid> RestrictedVisitUids { get; set; }

        /// <summary>A visit is restricted when the patient is, or when the visit itself is listed.</summary>
        public bool IsRestrictedVisitUid(Guid visitUid)
        {
            return IsRestrictedPatient || (RestrictedVisitUids != null && RestrictedVisitUids.Contains(visitUid));
        }

        /// <summary>The patient's history items (PatientHistory rows) that are restricted.</summary>
        public List<Guid> RestrictedPatientHistoryUids { get; set; }

        /// <summary>A history item is restricted when the patient is, or when the item itself is listed.</summary>
        public bool IsRestrictedPatientHistoryUid(Guid patientHistoryUid)
        {
            return IsRestrictedPatient || (RestrictedPatientHistoryUids != null && RestrictedPatientHistoryUids.Contains(patientHistoryUid));
        }
    }
}
