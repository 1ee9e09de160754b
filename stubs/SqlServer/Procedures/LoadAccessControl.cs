// Stand-in for SQL Server: stored procedure LoadAccessControl, the access control entries that apply to a user.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The AccessControl rows whose UserOrGroupUid is @UserUid or a user group that the user belongs
    /// to (UserGroupMember.MemberUserUid, then groups holding those groups through
    /// MemberUserGroupUid), the user's own rows first. With @Login = 1 only rows of a ListSecurity
    /// marked IsLoginSecurity come back; with @IdentityVerified = 0 rows of a ListSecurity marked
    /// RequiresIdentityVerification are left out.
    /// </summary>
    [StoredProcedure("LoadAccessControl", ResultTable = "AccessControl")]
    internal sealed class LoadAccessControl : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("AccessControl"))
            {
                return new DataTable("AccessControl");
            }
            Guid userUid = UidParameter(parameters, "UserUid");
            bool login = Flag(parameters, "Login");
            bool identityVerified = Flag(parameters, "IdentityVerified");

            List<Guid> grantees = Grantees(db, userUid);
            Dictionary<Guid, DataRow> securities = Rows(db, "ListSecurity")
                .GroupBy(r => Uid(r, "SecurityUid"))
                .ToDictionary(g => g.Key, g => g.First());

            DataTable result = db.Data.Tables["AccessControl"].Clone();
            IEnumerable<DataRow> granted = Rows(db, "AccessControl")
                .Where(r => grantees.Contains(Uid(r, "UserOrGroupUid")))
                .OrderBy(r => Uid(r, "UserOrGroupUid") == userUid ? 0 : 1);
            foreach (DataRow row in granted)
            {
                securities.TryGetValue(Uid(row, "SecurityUid"), out DataRow security);
                if (login && !IsSet(security, "IsLoginSecurity"))
                {
                    continue;
                }
                if (!identityVerified && IsSet(security, "RequiresIdentityVerification"))
                {
                    continue;
                }
                result.ImportRow(row);
            }
            return result;
        }

        /// <summary>The user and every user group the user is a member of, directly or through nested groups.</summary>
        private static List<Guid> Grantees(Database db, Guid userUid)
        {
            var grantees = new List<Guid> { userUid };
            List<DataRow> members = Rows(db, "UserGroupMember");
            bool added = true;
            while (added)
            {
                added = false;
                foreach (DataRow member in members)
                {
                    Guid group = Uid(member, "UserGroupUid");
                    Guid memberGroup = Uid(member, "MemberUserGroupUid");
                    bool isMember = Uid(member, "MemberUserUid") == userUid
                        || (memberGroup != Guid.Empty && memberGroup != userUid && grantees.Contains(memberGroup));
                    if (isMember && group != Guid.Empty && !grantees.Contains(group))
                    {
                        grantees.Add(group);
                        added = true;
                    }
                }
            }
            return grantees;
        }

        private static bool Flag(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && SqlValue.ChangeType(value, typeof(bool)) is bool flag && flag;
        }
    }
}
