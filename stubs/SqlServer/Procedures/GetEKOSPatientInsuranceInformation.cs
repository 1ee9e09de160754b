// Stand-in for SQL Server: stored procedure GetEKOSPatientInsuranceInformation, a person's insurance policies for EKOS.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ViewEKOSInsuranceInformation rows (one per policy, with plan and subscriber) of the
    /// person @PersonUid.
    /// </summary>
    [StoredProcedure("GetEKOSPatientInsuranceInformation", ResultTable = "ViewEKOSInsuranceInformation")]
    internal sealed class GetEKOSPatientInsuranceInformation : IStoredProcedure
    {
        private const string View = "ViewEKOSInsuranceInformation";

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid personUid = Uid(parameters.TryGetValue("PersonUid", out object value) ? value : null);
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
                .Where(r => personUid != Guid.Empty && Uid(r["PersonUid"]) == personUid))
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
    }
}
