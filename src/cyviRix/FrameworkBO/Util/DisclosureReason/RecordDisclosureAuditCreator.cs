/*
 * Builds one record disclosure audit from creation data. The factory creates the row in the given
 * context, and CreateAudit copies each value across unchanged and returns the row. Nothing here
 * saves the context, so the row persists only when the caller saves it.
 */
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.DisclosureReason
{
    /// <summary>
    /// Makes the record disclosure audit row of a disclosure, with every value of the creation data.
    /// </summary>
    public class RecordDisclosureAuditCreator : IRecordDisclosureAuditCreator
    {
        public RecordDisclosureAudit CreateAudit(ObjectContext context, RecordDisclosureAuditCreationData data)
        {
            // data must not be null, because the first copy below would throw after the row is
            // already created in the context.
            RecordDisclosureAudit audit = new RecordDisclosureAuditFactory(context).CreateObject();
            audit.DisclosedByUid = data.DisclosedByUid;
            audit.DisclosedBy = data.DisclosedBy;
            audit.DisclosureDate = data.DisclosureDate;
            audit.RequestedDate = data.RequestedDate;
            audit.PatientUid = data.PatientUid;
            audit.VisitUid = data.VisitUid;
            audit.DisclosedTo = data.DisclosedTo;
            audit.DisclosedToDescription = data.DisclosedToDescription;
            audit.DisclosureDescription = data.DisclosureDescription;
            audit.DisclosureReason = data.DisclosureReason;
            audit.DisclosureReasonUid = data.DisclosureReasonUid;
            audit.DisclosureRecipientUid = data.DisclosureRecipientUid;
            audit.DocumentName = data.DocumentName;
            audit.IsPortal = data.IsPortal;
            audit.DisclosureMethod = data.DisclosureMethod;
            audit.DisclosureType = data.DisclosureType;
            audit.RecipientType = data.RecipientType;
            // Nothing is validated or defaulted; unset values from the creation data, such as
            // Guid.Empty uids, land on the audit as they are.
            audit.Status = data.Status;
            return audit;
        }
    }
}
