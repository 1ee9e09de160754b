// Stand-in for SQL Server: the view dbo.ViewFindUserAndUserGroup (UserPRM union ListUserGroup, without the facility portal groups of RelServiceSiteUserGroup).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// The users and user groups in one list: a row per UserPRM (UId is its PersonUid,
    /// UserGroupType "User") and a row per ListUserGroup (UId is its UserGroupUid, UserGroupType
    /// "Group"), inactive ones included. A facility portal group (a group that a
    /// RelServiceSiteUserGroup links to a service site) is left out; it is in
    /// ViewFindUserAndUserGroupAndFacilityPortalGroup.
    /// </summary>
    [View("ViewFindUserAndUserGroup")]
    internal sealed class ViewFindUserAndUserGroup : IView
    {
        public void Fill(Database db, DataTable view)
        {
            var portalGroups = new HashSet<Guid>(Rows(db, "RelServiceSiteUserGroup").Select(r => Uid(r, "UserGroupUid")));
            var added = new HashSet<Guid>();
            foreach (DataRow user in Rows(db, "UserPRM"))
            {
                Add(view, added, Uid(user, "PersonUid"), "User");
            }
            foreach (DataRow group in Rows(db, "ListUserGroup").Where(g => !portalGroups.Contains(Uid(g, "UserGroupUid"))))
            {
                Add(view, added, Uid(group, "UserGroupUid"), "Group");
            }
        }

        private static void Add(DataTable view, HashSet<Guid> added, Guid uid, string userGroupType)
        {
            if (uid == Guid.Empty || !added.Add(uid))
            {
                return;
            }
            DataRow row = view.NewRow();
            row["UId"] = uid;
            row["UserGroupType"] = userGroupType;
            view.Rows.Add(row);
        }
    }
}
