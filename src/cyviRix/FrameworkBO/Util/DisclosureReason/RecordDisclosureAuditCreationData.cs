/*
 * Carries the values for one record disclosure audit. The constructor sets only the discloser, and
 * the rest are set afterwards. Anything left unset keeps its default: Guid.Empty,
 * DateTime.MinValue, null, or the enum's zero value. RecordDisclosureAuditCreator copies every
 * property onto the new audit row.
 */
using System;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Util.DisclosureReason
{
    /// <summary>
    /// The values of a record disclosure audit to create; made with the person who discloses.
    /// </summary>
    public class RecordDisclosureAuditCreationData
    {
        public RecordDisclosureAuditCreationData(Guid disclosedByUid, string disclosedBy)
        {
            DisclosedByUid = disclosedByUid;
            DisclosedBy = disclosedBy;
        }

        /// <summary>The person who discloses (for a visit summary, its provider).</summary>
        public Guid DisclosedByUid { get; set; }

        public string DisclosedBy { get; set; }

        /// <summary>
        /// DisclosureDate and RequestedDate are separate; a caller that sets only one leaves the
        /// other at DateTime.MinValue.
        /// </summary>
        public DateTime DisclosureDate { get; set; }

        public DateTime RequestedDate { get; set; }

        public Guid PatientUid { get; set; }

        public Guid VisitUid { get; set; }

        public string DisclosedTo { get; set; }

        public string DisclosedToDescription { get; set; }

        public string DisclosureDescription { get; set; }

        public string DisclosureReason { get; set; }

        public Guid DisclosureReasonUid { get; set; }

        public Guid DisclosureRecipientUid { get; set; }

        public string DocumentName { get; set; }

        /// <summary>
        /// These enum types are declared on RecordDisclosureAudit, so the values pass to the audit
        /// without conversion.
        /// </summary>
        public RecordDisclosureAudit.IsPortals IsPortal { get; set; }

        public RecordDisclosureAudit.DisclosureMethods DisclosureMethod { get; set; }

        public RecordDisclosureAudit.DisclosureTypes DisclosureType { get; set; }

        public RecordDisclosureAudit.RecipientTypes RecipientType { get; set; }

        public RecordDisclosureAudit.Statuss Status { get; set; }
    }
}
