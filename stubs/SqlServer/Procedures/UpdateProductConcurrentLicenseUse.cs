// Stand-in for SQL Server: stored procedure UpdateProductConcurrentLicenseUse, the refresh of a held licence seat.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Sets LastUsedDate of the ProductConcurrentLicenseUse row @productConcurrentLicenseUseUid to
    /// now and returns the number of rows updated (0 when the seat is gone).
    /// </summary>
    [StoredProcedure("UpdateProductConcurrentLicenseUse")]
    internal sealed class UpdateProductConcurrentLicenseUse : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("ProductConcurrentLicenseUse")
                || !parameters.TryGetValue("productConcurrentLicenseUseUid", out object value)
                || !(SqlValue.ChangeType(value, typeof(Guid)) is Guid uid))
            {
                return 0;
            }

            DataTable seats = db.Data.Tables["ProductConcurrentLicenseUse"];
            List<DataRow> rows = seats.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                .Where(r => Equals(SqlValue.ChangeType(r["ProductConcurrentLicenseUseUid"], typeof(Guid)), uid))
                .ToList();
            foreach (DataRow row in rows)
            {
                row["LastUsedDate"] = DateTime.Now;
                row.AcceptChanges();
            }
            return rows.Count;
        }
    }
}
