using System;
using System.Data.SqlClient;
using System.Linq;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// Tells the SQL Server errors that go away when the work is tried again (deadlock victim,
    /// timeout, database or connection briefly unavailable) from the others.
    /// </summary>
    public static class RetryableSqlExceptionMapper
    {
        private static readonly int[] RetryableNumbers = { 1205, -2, 233, 4060, 10053, 10054, 10060, 40197, 40501, 40613, 49918 };

        /// <summary>True when the exception, or one it wraps, is a SqlException with a retryable error number.</summary>
        public static bool IsRetryableException(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is SqlException sql && sql.Errors.Cast<SqlError>().Any(e => RetryableNumbers.Contains(e.Number)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
