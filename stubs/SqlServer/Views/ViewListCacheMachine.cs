// Stand-in for SQL Server: the view dbo.ViewListCacheMachine (the replication settings of ListCacheMachine).
using System.Data;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per cache machine (ListCacheMachine), active or not: its CacheMachineUid,
    /// ReplicateEverything, TriggerReplicationSeconds (null stays null: the scheduler then takes the
    /// practice's setting) and Inactive.
    /// </summary>
    [View("ViewListCacheMachine")]
    internal sealed class ViewListCacheMachine : IView
    {
        public void Fill(Database db, DataTable view)
        {
            foreach (DataRow machine in Rows(db, "ListCacheMachine"))
            {
                DataRow row = view.NewRow();
                foreach (DataColumn column in view.Columns)
                {
                    row[column] = SqlValue.ChangeType(Cell(machine, column.ColumnName), column.DataType);
                }
                view.Rows.Add(row);
            }
        }
    }
}
