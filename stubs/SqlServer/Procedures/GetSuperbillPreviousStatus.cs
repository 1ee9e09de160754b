// Stand-in for SQL Server: stored procedure GetSuperbillPreviousStatus, the status a superbill had before it moved to a given status.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The FromSuperbillStatusUid of the latest SuperbillStatusHistory row (by ChangedDate) of
    /// superbill @SuperbillUid that moved it to @ToSuperbillStatusUid; null when there is none.
    /// </summary>
    [StoredProcedure("GetSuperbillPreviousStatus")]
    internal sealed class GetSuperbillPreviousStatus : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid superbillUid = Uid(parameters.TryGetValue("SuperbillUid", out object superbill) ? superbill : null);
            Guid toStatusUid = Uid(parameters.TryGetValue("ToSuperbillStatusUid", out object status) ? status : null);
            if (!db.Data.Tables.Contains("SuperbillStatusHistory"))
            {
                return null;
            }
            DataRow latest = db.Data.Tables["SuperbillStatusHistory"].Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                .Where(r => Uid(r["SuperbillUid"]) == superbillUid && Uid(r["ToSuperbillStatusUid"]) == toStatusUid)
                .OrderByDescending(r => SqlValue.ChangeType(r["ChangedDate"], typeof(DateTime)) is DateTime changed ? changed : DateTime.MinValue)
                .FirstOrDefault();
            Guid previous = latest == null ? Guid.Empty : Uid(latest["FromSuperbillStatusUid"]);
            return previous == Guid.Empty ? null : (object)previous;
        }

        private static Guid Uid(object value)
        {
            object uid = SqlValue.ChangeType(value ?? DBNull.Value, typeof(Guid));
            return uid is Guid guid ? guid : Guid.Empty;
        }
    }
}
