// Stand-in for SQL Server: the SQL command that counts the providers holding an EPCS (controlled substance e-prescribing) seat.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The distinct providers other than @providerUid with an active ProviderDirectory row whose
    /// ServiceLevelList contains "ControlledSubstance", an active ProviderEPCS row and an active
    /// UserPRM row.
    /// </summary>
    [StoredProcedure("SELECT COUNT(*) FROM (SELECT pd.ProviderUid FROM ProviderDirectory pd INNER JOIN ProviderEPCS cs ON cs.ProviderUid = pd.ProviderUid INNER JOIN UserPRM usr ON usr.PersonUid = pd.ProviderUid WHERE pd.Inactive = 0 AND cs.Inactive = 0 AND usr.Inactive = 0 AND pd.providerUid != @providerUid AND CHARINDEX('ControlledSubstance', pd.ServiceLevelList) > 0 GROUP BY pd.ProviderUid) AS tab")]
    internal sealed class EPCSLicenseCount : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            object excluded = parameters.TryGetValue("providerUid", out object value) ? SqlValue.ChangeType(value, typeof(Guid)) : DBNull.Value;
            var enrolled = new HashSet<Guid>(Active(db, "ProviderEPCS").Select(r => Uid(r, "ProviderUid")));
            var users = new HashSet<Guid>(Active(db, "UserPRM").Select(r => Uid(r, "PersonUid")));
            return Active(db, "ProviderDirectory")
                .Where(r => (Convert.ToString(r["ServiceLevelList"]) ?? string.Empty).IndexOf("ControlledSubstance", StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(r => Uid(r, "ProviderUid"))
                .Where(uid => uid != Guid.Empty && excluded is Guid left && uid != left)
                .Where(uid => enrolled.Contains(uid) && users.Contains(uid))
                .Distinct()
                .Count();
        }

        /// <summary>The rows of the table whose Inactive is 0.</summary>
        private static IEnumerable<DataRow> Active(Database db, string table)
        {
            return !db.Data.Tables.Contains(table)
                ? Enumerable.Empty<DataRow>()
                : db.Data.Tables[table].Rows.Cast<DataRow>()
                    .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                    .Where(r => SqlValue.ChangeType(r["Inactive"], typeof(bool)) is bool inactive && !inactive)
                    .ToList();
        }

        private static Guid Uid(DataRow row, string column)
        {
            return SqlValue.ChangeType(row[column], typeof(Guid)) is Guid uid ? uid : Guid.Empty;
        }
    }
}
