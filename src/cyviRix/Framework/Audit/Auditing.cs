using System;
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Audit
{
    /// <summary>
    /// Writes audit entries (security denials and the like). There is no audit table in this build,
    /// so each entry is written to the framework log.
    /// </summary>
    public static class Auditing
    {
        /// <summary>
        /// Audits an event of this machine and user.
        /// </summary>
        public static void WriteAudit(string description, string auditType, Guid objectUid)
        {
            Logging.LogMessage(Logging.MyLogger, string.Format(
                "Audit [{0}] {1} (object {2}, machine {3}, user {4})",
                auditType, description, objectUid, Environment.MachineName, Environment.UserName));
        }

        /// <summary>
        /// Audits an event that the server handled for a client.
        /// </summary>
        public static void WriteAuditServer(DBContext dbContext, string machineName, string description, string auditType,
            Guid objectUid, string objectName, Guid userUid, string userLogin, Guid patientUid)
        {
            Logging.LogMessage(Logging.MyLogger, string.Format(
                "Audit [{0}] {1} (database {2}, machine {3}, object {4} {5}, user {6} {7}, patient {8})",
                auditType, description, dbContext == null ? string.Empty : dbContext.Server + "/" + dbContext.Database, machineName, objectName, objectUid, userLogin, userUid, patientUid));
        }
    }
}
