// Stand-in for SQL Server: stored procedure LoadMessageCenter, the data a user's message center starts from.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Three tables: the AccessControl rows that grant @userUid something (ParentObjectUid =
    /// @userUid, Permission > 0), the saved message filters (ListFilter) and the active message
    /// urgencies (ListMessageUrgency with Inactive = 0) in DisplayOrder. A table that was never made
    /// is left out.
    /// </summary>
    [StoredProcedure("LoadMessageCenter")]
    internal sealed class LoadMessageCenter : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid userUid = UidParameter(parameters, "userUid");
            var result = new DataSet("LoadMessageCenter");
            Copy(result, db, "AccessControl", Rows(db, "AccessControl")
                .Where(r => Uid(r, "ParentObjectUid") == userUid && Number(r, "Permission") > 0));
            Copy(result, db, "ListFilter", Rows(db, "ListFilter"));
            Copy(result, db, "ListMessageUrgency", Rows(db, "ListMessageUrgency")
                .Where(r => Number(r, "Inactive") == 0)
                .OrderBy(r => Number(r, "DisplayOrder")));
            return result;
        }

        private static long Number(DataRow row, string column)
        {
            object value = SqlValue.ChangeType(Cell(row, column), typeof(long));
            return value is long number ? number : 0;
        }
    }
}
