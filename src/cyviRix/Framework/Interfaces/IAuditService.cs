using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Writes audit entries for what a user did to a patient's record.
    /// </summary>
    public interface IAuditService
    {
        void WriteAudit(string description, string auditType, Guid objectUid, Guid userUid, Guid patientUid);
    }
}
