// Stand-in for SQL Server: the view dbo.ViewARBatch (ARBatch with its general ledger date).
using System.Data;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>One row per AR batch (ARBatch): its uid and its GLDate.</summary>
    [View("ViewARBatch")]
    internal sealed class ViewARBatch : IView
    {
        public void Fill(Database db, DataTable view)
        {
            foreach (DataRow batch in Rows(db, "ARBatch"))
            {
                DataRow row = view.NewRow();
                row["ARBatchUid"] = Uid(batch, "ARBatchUid");
                row["GLDate"] = SqlValue.ChangeType(Cell(batch, "GLDate"), view.Columns["GLDate"].DataType);
                view.Rows.Add(row);
            }
        }
    }
}
