// Stand-in for SQL Server: the SQL commands that count the users holding a seat of a per-user licensed feature.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// SELECT COUNT([&lt;Feature&gt;License]) FROM UserPRM WHERE Inactive = 0 AND PersonUid &lt;&gt;
    /// @personUid AND [&lt;Feature&gt;License] = 1: the active users other than @personUid whose
    /// feature column holds 1.
    /// </summary>
    internal abstract class UserFeatureLicenseCount : IStoredProcedure
    {
        protected abstract string LicenseColumn { get; }

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("UserPRM"))
            {
                return 0;
            }
            object personUid = parameters.TryGetValue("personUid", out object value) ? SqlValue.ChangeType(value, typeof(Guid)) : DBNull.Value;
            return db.Data.Tables["UserPRM"].Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                .Where(r => SqlValue.ChangeType(r["Inactive"], typeof(bool)) is bool inactive && !inactive)
                .Where(r => SqlValue.ChangeType(r["PersonUid"], typeof(Guid)) is Guid person && personUid is Guid left && person != left)
                .Count(r => SqlValue.ChangeType(r[LicenseColumn], typeof(int)) is int seat && seat == 1);
        }
    }

    [StoredProcedure("SELECT COUNT([DralanoMobileLicense]) FROM UserPRM WHERE Inactive = 0 AND PersonUid <> @personUid AND [DralanoMobileLicense] = 1")]
    internal sealed class DralanoMobileLicenseCount : UserFeatureLicenseCount
    {
        protected override string LicenseColumn => "DralanoMobileLicense";
    }

    [StoredProcedure("SELECT COUNT([ICSSigLicense]) FROM UserPRM WHERE Inactive = 0 AND PersonUid <> @personUid AND [ICSSigLicense] = 1")]
    internal sealed class ICSSigLicenseCount : UserFeatureLicenseCount
    {
        protected override string LicenseColumn => "ICSSigLicense";
    }
}
