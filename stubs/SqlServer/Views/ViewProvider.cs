// Stand-in for SQL Server: the view dbo.ViewProvider (Provider left joined to the active UserPRM of the same person).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per provider (Provider): its PersonUid, ProviderRoleID, ProviderLicense, FTE and
    /// Inactive, and IsActiveUser, true when a UserPRM row of the same PersonUid is not inactive.
    /// </summary>
    [View("ViewProvider")]
    internal sealed class ViewProvider : IView
    {
        private static readonly string[] ProviderColumns = { "PersonUid", "ProviderRoleID", "ProviderLicense", "FTE", "Inactive" };

        public void Fill(Database db, DataTable view)
        {
            var activeUsers = new HashSet<Guid>(Rows(db, "UserPRM")
                .Where(u => SqlValue.ChangeType(Cell(u, "Inactive"), typeof(bool)) is bool inactive && !inactive)
                .Select(u => Uid(u, "PersonUid")));
            foreach (DataRow provider in Rows(db, "Provider"))
            {
                DataRow row = view.NewRow();
                foreach (string column in ProviderColumns)
                {
                    row[column] = SqlValue.ChangeType(Cell(provider, column), view.Columns[column].DataType);
                }
                row["IsActiveUser"] = activeUsers.Contains(Uid(provider, "PersonUid"));
                view.Rows.Add(row);
            }
        }
    }
}
