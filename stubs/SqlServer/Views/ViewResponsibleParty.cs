// Stand-in for SQL Server: the view dbo.ViewResponsibleParty (AccountResponsibleParty left joined to the Person it is).
using System.Data;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per account responsible party (AccountResponsibleParty), a person's or a
    /// corporation's alike (the Person join is a left join, so corporate parties are kept). The
    /// entity carries only AccountResponsiblePartyUid, so no Person column is read.
    /// </summary>
    [View("ViewResponsibleParty")]
    internal sealed class ViewResponsibleParty : IView
    {
        public void Fill(Database db, DataTable view)
        {
            foreach (DataRow party in Rows(db, "AccountResponsibleParty"))
            {
                DataRow row = view.NewRow();
                row["AccountResponsiblePartyUid"] = Uid(party, "AccountResponsiblePartyUid");
                view.Rows.Add(row);
            }
        }
    }
}
