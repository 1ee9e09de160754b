// Stand-in for SQL Server: the SQL commands that count the active providers of a role against the provider licence.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE
    /// p.PersonUid &lt;&gt; @providerUid AND p.ProviderRoleID = @providerRoleID AND p.Inactive = 0
    /// AND u.Inactive = 0, narrowed by each command's licence and FTE conditions.
    /// </summary>
    internal abstract class ProviderLicenseCount : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("Provider") || !db.Data.Tables.Contains("UserPRM"))
            {
                return 0;
            }
            object excluded = Value(parameters, "providerUid", typeof(Guid));
            object role = Value(parameters, "providerRoleID", typeof(int));
            object license = Value(parameters, "providerLicense", typeof(int));
            var activeUsers = new HashSet<Guid>(Rows(db.Data.Tables["UserPRM"])
                .Where(u => IsFalse(u["Inactive"]))
                .Select(u => SqlValue.ChangeType(u["PersonUid"], typeof(Guid)))
                .OfType<Guid>());

            return Rows(db.Data.Tables["Provider"])
                .Where(p => SqlValue.ChangeType(p["PersonUid"], typeof(Guid)) is Guid person && activeUsers.Contains(person)
                    && excluded is Guid left && person != left)
                .Where(p => role is int wanted && SqlValue.ChangeType(p["ProviderRoleID"], typeof(int)) is int stored && stored == wanted)
                .Where(p => IsFalse(p["Inactive"]))
                .Count(p => Matches(SqlValue.ChangeType(p["ProviderLicense"], typeof(int)), license, !(SqlValue.ChangeType(p["FTE"], typeof(decimal)) is DBNull)));
        }

        /// <summary>The command's own conditions on ProviderLicense (DBNull when null), @providerLicense and whether FTE is set.</summary>
        protected abstract bool Matches(object providerLicense, object licenseParameter, bool hasFte);

        /// <summary>p.ProviderLicense &amp; @providerLicense = @providerLicense (false when either is null).</summary>
        protected static bool HasLicenseBits(object providerLicense, object licenseParameter)
        {
            return providerLicense is int stored && licenseParameter is int bits && (stored & bits) == bits;
        }

        /// <summary>ISNULL(p.ProviderLicense, 0) = 0.</summary>
        protected static bool HasNoLicense(object providerLicense)
        {
            return !(providerLicense is int stored) || stored == 0;
        }

        private static object Value(IReadOnlyDictionary<string, object> parameters, string name, Type type)
        {
            return parameters.TryGetValue(name, out object value) ? SqlValue.ChangeType(value, type) : DBNull.Value;
        }

        private static bool IsFalse(object value)
        {
            return SqlValue.ChangeType(value, typeof(bool)) is bool flag && !flag;
        }

        private static IEnumerable<DataRow> Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList();
        }
    }

    /// <summary>The Patient role ("Test Provider"): no licence or FTE condition.</summary>
    [StoredProcedure("SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID AND p.Inactive = 0 AND u.Inactive = 0")]
    internal sealed class TestProviderLicenseCount : ProviderLicenseCount
    {
        protected override bool Matches(object providerLicense, object licenseParameter, bool hasFte)
        {
            return true;
        }
    }

    /// <summary>Providers with no licence and no FTE.</summary>
    [StoredProcedure("SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID AND ISNULL(p.ProviderLicense, 0) = 0 AND p.FTE IS NULL AND p.Inactive = 0 AND u.Inactive = 0")]
    internal sealed class UnlicensedProviderLicenseCount : ProviderLicenseCount
    {
        protected override bool Matches(object providerLicense, object licenseParameter, bool hasFte)
        {
            return HasNoLicense(providerLicense) && !hasFte;
        }
    }

    /// <summary>Providers with no licence and an FTE.</summary>
    [StoredProcedure("SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID AND ISNULL(p.ProviderLicense, 0) = 0 AND p.FTE IS NOT NULL AND p.Inactive = 0 AND u.Inactive = 0")]
    internal sealed class UnlicensedFteProviderLicenseCount : ProviderLicenseCount
    {
        protected override bool Matches(object providerLicense, object licenseParameter, bool hasFte)
        {
            return HasNoLicense(providerLicense) && hasFte;
        }
    }

    /// <summary>Providers holding every bit of @providerLicense, with no FTE.</summary>
    [StoredProcedure("SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID AND p.ProviderLicense & @providerLicense = @providerLicense AND p.FTE IS NULL AND p.Inactive = 0 AND u.Inactive = 0")]
    internal sealed class LicensedProviderLicenseCount : ProviderLicenseCount
    {
        protected override bool Matches(object providerLicense, object licenseParameter, bool hasFte)
        {
            return HasLicenseBits(providerLicense, licenseParameter) && !hasFte;
        }
    }

    /// <summary>Providers holding every bit of @providerLicense, with an FTE.</summary>
    [StoredProcedure("SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID AND p.ProviderLicense & @providerLicense = @providerLicense AND p.FTE IS NOT NULL AND p.Inactive = 0 AND u.Inactive = 0")]
    internal sealed class LicensedFteProviderLicenseCount : ProviderLicenseCount
    {
        protected override bool Matches(object providerLicense, object licenseParameter, bool hasFte)
        {
            return HasLicenseBits(providerLicense, licenseParameter) && hasFte;
        }
    }
}
