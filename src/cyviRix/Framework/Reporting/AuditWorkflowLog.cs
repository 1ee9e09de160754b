using System;
using cyviRix.Framework.Util;
using Neo.Core;

namespace cyviRix.Framework.Reporting
{
    /// <summary>
    /// Audits the log of a workflow run. There is no workflow audit table in this build, so the
    /// audit is written to the framework log under a new uid.
    /// </summary>
    public static class AuditWorkflowLog
    {
        /// <summary>
        /// Writes the audit and returns its uid. Nothing is added to or saved in
        /// <paramref name="context"/>, so the caller's SaveChanges is not affected.
        /// </summary>
        public static Guid WriteWorkflowAuditWithSafeSave(ObjectContext context, WorkflowAuditWriteArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            Guid auditWorkflowLogUid = Guid.NewGuid();
            Logging.LogMessage(Logging.MyLogger, string.Format(
                "Workflow audit {0}: {1}{2}{3}",
                auditWorkflowLogUid, args.WorkflowDescription, Environment.NewLine, args.WorkflowLog));
            return auditWorkflowLogUid;
        }
    }
}
