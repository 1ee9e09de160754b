// Stand-in for SQL Server: procedure LoadPatientProblemDiagnosisHistoryForHCC, a patient's diagnosis history as of a date.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The PatientProblemDiagnosisHistory rows of @patientUid that became active on or before the
    /// day of @asOfDate (all of them when @asOfDate is null), in active-date order. @version 1 is
    /// the only result layout: the history rows as stored.
    /// </summary>
    [StoredProcedure("LoadPatientProblemDiagnosisHistoryForHCC", ResultTable = "PatientProblemDiagnosisHistory")]
    internal sealed class LoadPatientProblemDiagnosisHistoryForHCC : IStoredProcedure
    {
        private const string Table = "PatientProblemDiagnosisHistory";

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains(Table))
            {
                return new DataTable(Table);
            }

            DataTable history = db.Data.Tables[Table];
            object patientUid = SqlValue.ChangeType(Parameter(parameters, "patientUid"), typeof(Guid));
            object asOf = SqlValue.ChangeType(Parameter(parameters, "asOfDate"), typeof(DateTime));

            DataTable result = history.Clone();
            foreach (DataRow row in history.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && Equals(r["PatientUid"], patientUid))
                .Where(r => asOf is DBNull || r["ActiveDate"] is DBNull || ((DateTime)r["ActiveDate"]).Date <= ((DateTime)asOf).Date)
                .OrderBy(r => r["ActiveDate"] is DBNull ? DateTime.MinValue : (DateTime)r["ActiveDate"]))
            {
                result.ImportRow(row);
            }
            return result;
        }

        private static object Parameter(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) ? value : null;
        }
    }
}
