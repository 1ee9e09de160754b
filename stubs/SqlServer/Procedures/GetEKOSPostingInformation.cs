// Stand-in for SQL Server: stored procedure GetEKOSPostingInformation, the ledger postings of a superbill procedure for EKOS.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ViewEKOSPostingInformation rows (one per ledger row) of the superbill procedure
    /// @SuperbillProcedureUid, in posting order (PostingDate, then CreatedDateTime).
    /// </summary>
    [StoredProcedure("GetEKOSPostingInformation", ResultTable = "ViewEKOSPostingInformation")]
    internal sealed class GetEKOSPostingInformation : IStoredProcedure
    {
        private const string View = "ViewEKOSPostingInformation";

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid procedureUid = Uid(parameters.TryGetValue("SuperbillProcedureUid", out object value) ? value : null);
            // A missing view gives an empty table with no columns here, where SQL Server fails the
            // call with an invalid object name error.
            if (!db.Data.Tables.Contains(View))
            {
                return new DataTable(View);
            }
            DataTable view = db.Data.Tables[View];
            DataTable result = view.Clone();
            foreach (DataRow row in view.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                .Where(r => procedureUid != Guid.Empty && Uid(r["SuperbillProcedureUid"]) == procedureUid)
                .OrderBy(r => Time(r, "PostingDate"))
                .ThenBy(r => Time(r, "CreatedDateTime")))
            {
                result.ImportRow(row);
            }
            return result;
        }

        private static Guid Uid(object value)
        {
            object uid = SqlValue.ChangeType(value ?? DBNull.Value, typeof(Guid));
            return uid is Guid guid ? guid : Guid.Empty;
        }

        private static DateTime Time(DataRow row, string column)
        {
            object value = row.Table.Columns.Contains(column) ? SqlValue.ChangeType(row[column], typeof(DateTime)) : DBNull.Value;
            return value is DateTime time ? time : DateTime.MinValue;
        }
    }
}
