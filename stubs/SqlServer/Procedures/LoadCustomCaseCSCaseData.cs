// Stand-in for SQL Server: stored procedure LoadCustomCaseCSCaseData, the custom form data of a patient case.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The PatientCaseModuleData rows of the case @patientCaseUid for the form @formLayoutUid (its
    /// CaseTypeModuleUid), newest first; then that ListFormLayout row and the Person rows of the
    /// people who last changed the data.
    /// </summary>
    [StoredProcedure("LoadCustomCaseCSCaseData", ResultTable = "PatientCaseModuleData")]
    internal sealed class LoadCustomCaseCSCaseData : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid patientCaseUid = UidParameter(parameters, "patientCaseUid");
            Guid formLayoutUid = UidParameter(parameters, "formLayoutUid");
            var result = new DataSet();
            List<DataRow> moduleData = RowsWhere(db, "PatientCaseModuleData", "PatientCaseUid", new[] { patientCaseUid })
                .Where(r => Uid(r, "CaseTypeModuleUid") == formLayoutUid)
                .OrderByDescending(r => Time(r, "LastModifiedDate") ?? DateTime.MinValue)
                .ToList();
            Copy(result, db, "PatientCaseModuleData", moduleData);
            CopyWhere(result, db, "ListFormLayout", "FormLayoutUid", new[] { formLayoutUid });
            CopyWhere(result, db, "Person", "PersonUid", moduleData.Select(r => Uid(r, "LastModifiedByUid")));
            return result;
        }
    }
}
