// Stand-in for SQL Server: stored procedure GetNumberOfProductLicensesInUse, the count of a product's held licence seats.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The number of ProductConcurrentLicenseUse rows of @productCode used within the last
    /// @timespanInSeconds seconds. A seat not refreshed since it was registered (LastUsedDate null;
    /// SQL Server stamps it on insert, this stand-in has no column defaults) counts as in use.
    /// </summary>
    [StoredProcedure("GetNumberOfProductLicensesInUse")]
    internal sealed class GetNumberOfProductLicensesInUse : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("ProductConcurrentLicenseUse"))
            {
                return 0;
            }
            string productCode = parameters.TryGetValue("productCode", out object code) && code != null
                ? Convert.ToString(code, CultureInfo.InvariantCulture).TrimEnd()
                : null;
            double seconds = parameters.TryGetValue("timespanInSeconds", out object timespan) && timespan != null
                ? Convert.ToDouble(timespan, CultureInfo.InvariantCulture)
                : 0;
            DateTime since = DateTime.Now.AddSeconds(-seconds);

            return db.Data.Tables["ProductConcurrentLicenseUse"].Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                .Where(r => productCode != null && string.Equals(Convert.ToString(r["ProductCode"], CultureInfo.InvariantCulture).TrimEnd(), productCode, StringComparison.OrdinalIgnoreCase))
                .Count(r => !(SqlValue.ChangeType(r["LastUsedDate"], typeof(DateTime)) is DateTime used) || used >= since);
        }
    }
}
