// Stand-in for SQL Server: the view dbo.ViewMessageFilterACL (Message with its creator, MessageUser users and UserGroupMember members of MessageUser groups).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per message and user who may see it: the message's creator, the users it is assigned
    /// to (MessageUser.UserUid) and the member users (UserGroupMember.MemberUserUid) of the groups it
    /// is assigned to (MessageUser.UserGroupUid); nested groups are not followed. The row's uid is
    /// the MD5 of the message and user uids, so it is the same on every read.
    /// </summary>
    [View("ViewMessageFilterACL")]
    internal sealed class ViewMessageFilterACL : IView
    {
        public void Fill(Database db, DataTable view)
        {
            ILookup<Guid, DataRow> assignees = Rows(db, "MessageUser").ToLookup(r => Uid(r, "MessageUid"));
            ILookup<Guid, Guid> members = Rows(db, "UserGroupMember").ToLookup(r => Uid(r, "UserGroupUid"), r => Uid(r, "MemberUserUid"));
            foreach (DataRow message in Rows(db, "Message"))
            {
                Guid messageUid = Uid(message, "MessageUid");
                IEnumerable<Guid> users = new[] { Uid(message, "CreatedByUid") }
                    .Concat(assignees[messageUid].Select(a => Uid(a, "UserUid")))
                    .Concat(assignees[messageUid]
                        .Select(a => Uid(a, "UserGroupUid"))
                        .Where(group => group != Guid.Empty)
                        .SelectMany(group => members[group]));
                foreach (Guid userUid in users.Where(u => u != Guid.Empty).Distinct())
                {
                    DataRow row = view.NewRow();
                    row["ViewMessageFilterACLUid"] = RowUid(messageUid, userUid);
                    row["MessageUid"] = messageUid;
                    row["UserUid"] = userUid;
                    view.Rows.Add(row);
                }
            }
        }

        /// <summary>The MD5 of the two uids' bytes as a uid.</summary>
        private static Guid RowUid(Guid messageUid, Guid userUid)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(messageUid.ToByteArray().Concat(userUid.ToByteArray()).ToArray()));
            }
        }
    }
}
