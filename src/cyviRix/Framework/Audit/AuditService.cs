/*
 * Implements IAuditService by forwarding each entry to the static Auditing writer, along with the
 * injected database context and this machine's name.
 */
using System;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Audit
{
    /// <summary>
    /// Audits through <see cref="Auditing"/> for the program's database.
    /// </summary>
    public class AuditService : IAuditService
    {
        private readonly IDBContext _dbContext;

        public AuditService(IDBContext dbContext)
        {
            _dbContext = dbContext;
        }

        public void WriteAudit(string description, string auditType, Guid objectUid, Guid userUid, Guid patientUid)
        {
            // The cast gives null when the context is not a DBContext, and the entry is then
            // written without a database. The object name and user login are passed as null.
            Auditing.WriteAuditServer(_dbContext as DBContext, Environment.MachineName, description, auditType,
                objectUid, null, userUid, null, patientUid);
        }
    }
}
