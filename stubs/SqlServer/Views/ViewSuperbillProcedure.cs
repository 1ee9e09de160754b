// Stand-in for SQL Server: the view dbo.ViewSuperbillProcedure (SuperbillProcedure left joined to ListProcedure and ListServiceSite).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per superbill procedure line (SuperbillProcedure) with its batch, order, modifiers,
    /// units, allowed amount, service start date and last change, the Code of its procedure
    /// (ListProcedure) and the Name of its service site (ListServiceSite); both null when the line
    /// has none.
    /// </summary>
    [View("ViewSuperbillProcedure")]
    internal sealed class ViewSuperbillProcedure : IView
    {
        public void Fill(Database db, DataTable view)
        {
            Dictionary<Guid, DataRow> procedures = Index(db, "ListProcedure", "ProcedureUid");
            Dictionary<Guid, DataRow> sites = Index(db, "ListServiceSite", "ServiceSiteUid");
            foreach (DataRow line in Rows(db, "SuperbillProcedure"))
            {
                DataRow procedure = Find(procedures, Uid(line, "ProcedureUid"));
                DataRow site = Find(sites, Uid(line, "ServiceSiteUid"));
                DataRow row = view.NewRow();
                SetColumn(row, "SuperbillProcedureUid", line, "SuperbillProcedureUid");
                SetColumn(row, "SuperbillUid", line, "SuperbillUid");
                SetColumn(row, "ArBatchUid", line, "ARBatchUid");
                SetColumn(row, "DisplayOrder", line, "DisplayOrder");
                SetColumn(row, "Code", procedure, "Code");
                SetColumn(row, "Modifiers", line, "Modifiers");
                SetColumn(row, "Units", line, "Units");
                SetColumn(row, "ServiceSiteName", site, "Name");
                SetColumn(row, "TotalAllowed", line, "TotalAllowed");
                SetColumn(row, "ProcedureServiceDateStart", line, "ServiceDateStart");
                SetColumn(row, "LastModifiedDate", line, "LastModifiedDate");
                SetColumn(row, "LastModifiedByUid", line, "LastModifiedByUid");
                view.Rows.Add(row);
            }
        }

        /// <summary>Sets the view column to the source row's column, in the view column's type (null when there is no source row).</summary>
        private static void SetColumn(DataRow row, string column, DataRow source, string sourceColumn)
        {
            row[column] = SqlValue.ChangeType(Cell(source, sourceColumn), row.Table.Columns[column].DataType);
        }
    }
}
