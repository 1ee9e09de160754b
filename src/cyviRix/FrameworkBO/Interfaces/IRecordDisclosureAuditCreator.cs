using cyviRix.FrameworkBO.Util.DisclosureReason;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Records that patient information was disclosed (a record disclosure audit row).
    /// </summary>
    public interface IRecordDisclosureAuditCreator
    {
        /// <summary>Adds the audit row to the context; the caller saves it.</summary>
        RecordDisclosureAudit CreateAudit(ObjectContext context, RecordDisclosureAuditCreationData data);
    }
}
