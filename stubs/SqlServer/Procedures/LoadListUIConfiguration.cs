// Stand-in for SQL Server: stored procedure LoadListUIConfiguration, the UI configurations a person has chosen.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The active ListUIConfiguration rows that RelPersonUIConfiguration links to @personUid,
    /// sorted by name.
    /// </summary>
    [StoredProcedure("LoadListUIConfiguration", ResultTable = "ListUIConfiguration")]
    internal sealed class LoadListUIConfiguration : IStoredProcedure
    {
        /// <summary>
        /// When the ListUIConfiguration table is absent, this stub returns an empty table with no
        /// columns, whereas SQL Server fails a query on a missing table with an invalid object name
        /// error.
        /// </summary>
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("ListUIConfiguration"))
            {
                return new DataTable("ListUIConfiguration");
            }
            DataTable configurations = db.Data.Tables["ListUIConfiguration"];
            object personUid = parameters.TryGetValue("personUid", out object value) ? SqlValue.ChangeType(value, typeof(Guid)) : DBNull.Value;
            var chosen = new HashSet<Guid>(Rows(db.Data.Tables["RelPersonUIConfiguration"])
                .Where(link => Equals(SqlValue.ChangeType(link["PersonUid"], typeof(Guid)), personUid))
                .Select(link => SqlValue.ChangeType(link["UIConfigurationUid"], typeof(Guid)))
                .OfType<Guid>());

            DataTable result = configurations.Clone();
            foreach (DataRow configuration in Rows(configurations)
                .Where(c => SqlValue.ChangeType(c["UIConfigurationUid"], typeof(Guid)) is Guid uid && chosen.Contains(uid))
                .Where(c => !(SqlValue.ChangeType(c["Inactive"], typeof(bool)) is bool inactive && inactive))
                .OrderBy(c => Convert.ToString(c["Name"]), StringComparer.OrdinalIgnoreCase))
            {
                result.ImportRow(configuration);
            }
            return result;
        }

        private static IEnumerable<DataRow> Rows(DataTable table)
        {
            return table == null
                ? Enumerable.Empty<DataRow>()
                : table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList();
        }
    }
}
