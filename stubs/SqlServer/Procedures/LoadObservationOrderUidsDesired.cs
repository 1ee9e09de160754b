// Stand-in for SQL Server: stored procedure LoadObservationOrderUidsDesired, a patient's result orders chosen by provider, type and lab.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ObservationOrder rows of the patient @PatientUid that are not deleted and pass each list
    /// filter given (uids separated by ',' or ';'; a null list does not filter):
    /// @OrderingProviderUids (OrderProviderUid), @ApprovingProviderUids (ApproveProviderUid),
    /// @AttachmentTypeUids, @LaboratoryUids and @ObservationTypeUids (ObservationUid). Newest result
    /// first: by ResultDateTime, then ExtractDateTime, descending; orders without a result date last.
    /// </summary>
    [StoredProcedure("LoadObservationOrderUidsDesired", ResultTable = "ObservationOrder")]
    internal sealed class LoadObservationOrderUidsDesired : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid patientUid = UidParameter(parameters, "PatientUid");
            var filters = new[]
            {
                new { Column = "OrderProviderUid", Uids = UidListParameter(parameters, "OrderingProviderUids") },
                new { Column = "ApproveProviderUid", Uids = UidListParameter(parameters, "ApprovingProviderUids") },
                new { Column = "AttachmentTypeUid", Uids = UidListParameter(parameters, "AttachmentTypeUids") },
                new { Column = "LaboratoryUid", Uids = UidListParameter(parameters, "LaboratoryUids") },
                new { Column = "ObservationUid", Uids = UidListParameter(parameters, "ObservationTypeUids") }
            };
            List<DataRow> orders = RowsWhere(db, "ObservationOrder", "PatientUid", new[] { patientUid })
                .Where(o => !(Cell(o, "IsDelete") is bool deleted && deleted))
                .Where(o => filters.All(f => f.Uids == null || f.Uids.Contains(Uid(o, f.Column))))
                .OrderByDescending(o => Time(o, "ResultDateTime") ?? DateTime.MinValue)
                .ThenByDescending(o => Time(o, "ExtractDateTime") ?? DateTime.MinValue)
                .ToList();
            var result = new DataSet();
            Copy(result, db, "ObservationOrder", orders);
            return result;
        }
    }
}
