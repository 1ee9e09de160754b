// Stand-in for SQL Server: the view dbo.ViewFindUserAndUserGroupAndFacilityPortalGroup (UserPRM union ListUserGroup, the facility portal groups included).
using System;
using System.Collections.Generic;
using System.Data;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// The users, user groups and facility portal groups in one list: a row per UserPRM (UId is
    /// its PersonUid) and a row per ListUserGroup (UId is its UserGroupUid), inactive ones
    /// included. A facility portal group is a ListUserGroup that a RelServiceSiteUserGroup links
    /// to a service site, so it is among the groups.
    /// </summary>
    [View("ViewFindUserAndUserGroupAndFacilityPortalGroup")]
    internal sealed class ViewFindUserAndUserGroupAndFacilityPortalGroup : IView
    {
        public void Fill(Database db, DataTable view)
        {
            var added = new HashSet<Guid>();
            foreach (DataRow user in Rows(db, "UserPRM"))
            {
                Add(view, added, Uid(user, "PersonUid"));
            }
            foreach (DataRow group in Rows(db, "ListUserGroup"))
            {
                Add(view, added, Uid(group, "UserGroupUid"));
            }
        }

        private static void Add(DataTable view, HashSet<Guid> added, Guid uid)
        {
            if (uid == Guid.Empty || !added.Add(uid))
            {
                return;
            }
            DataRow row = view.NewRow();
            row["UId"] = uid;
            view.Rows.Add(row);
        }
    }
}
