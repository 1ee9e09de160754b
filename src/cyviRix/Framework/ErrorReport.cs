using System;
using System.Diagnostics;
using System.Text;
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;

namespace cyviRix.Framework
{
    /// <summary>
    /// Reports exceptions that the user or support should see. There is no error report table in
    /// this build, so the report is written to the framework log.
    /// </summary>
    public static class ErrorReport
    {
        /// <summary>
        /// Writes the report: the database it happened on, the message, optional details and user,
        /// the exception and the stack trace of the place that reports it.
        /// </summary>
        public static void ReportException(DBContext dbContext, Exception exception, StackTrace stackTrace,
            string message, string details, string userLogin)
        {
            var report = new StringBuilder();
            report.Append("Error report");
            if (dbContext != null)
            {
                report.AppendFormat(" ({0}/{1})", dbContext.Server, dbContext.Database);
            }
            report.Append(": ").Append(message);
            if (!string.IsNullOrEmpty(details))
            {
                report.AppendLine().Append("Details: ").Append(details);
            }
            if (!string.IsNullOrEmpty(userLogin))
            {
                report.AppendLine().Append("User: ").Append(userLogin);
            }
            if (stackTrace != null)
            {
                report.AppendLine().Append("Reported at:").AppendLine().Append(stackTrace);
            }

            Logging.LogException(Logging.MyLogger, report.ToString(), exception);
        }
    }
}
