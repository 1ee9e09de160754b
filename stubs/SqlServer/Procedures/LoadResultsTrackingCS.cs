// Stand-in for SQL Server: stored procedure LoadResultsTrackingCS, one observation order with what its results document prints.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ObservationOrder row of @ObservationOrderUid, then its ObservationValue rows, its linked
    /// attachment groups (RelAttachmentGroup, AttachmentGroup, Attachment), and its ListObservation,
    /// ListLaboratory, ListAttachmentType, VisitProcedure and ListProcedure rows.
    /// </summary>
    [StoredProcedure("LoadResultsTrackingCS", ResultTable = "ObservationOrder")]
    internal sealed class LoadResultsTrackingCS : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid orderUid = UidParameter(parameters, "ObservationOrderUid");
            var result = new DataSet();
            List<DataRow> orders = RowsWhere(db, "ObservationOrder", "ObservationOrderUid", new[] { orderUid });
            if (orders.Count == 0)
            {
                return result;
            }
            Copy(result, db, "ObservationOrder", orders);
            CopyWhere(result, db, "ObservationValue", "ObservationOrderUid", new[] { orderUid });
            List<DataRow> links = RowsWhere(db, "RelAttachmentGroup", "ObservationOrderUid", new[] { orderUid });
            Copy(result, db, "RelAttachmentGroup", links);
            CopyWhere(result, db, "AttachmentGroup", "AttachmentGroupUid", links.Select(l => Uid(l, "AttachmentGroupUid")));
            CopyWhere(result, db, "Attachment", "AttachmentGroupUid", links.Select(l => Uid(l, "AttachmentGroupUid")));
            CopyWhere(result, db, "ListObservation", "ObservationUid", orders.Select(o => Uid(o, "ObservationUid")));
            CopyWhere(result, db, "ListLaboratory", "LaboratoryUid", orders.Select(o => Uid(o, "LaboratoryUid")));
            CopyWhere(result, db, "ListAttachmentType", "AttachmentTypeUid", orders.Select(o => Uid(o, "AttachmentTypeUid")));
            List<DataRow> procedures = RowsWhere(db, "VisitProcedure", "VisitProcedureUid", orders.Select(o => Uid(o, "VisitProcedureUid")));
            Copy(result, db, "VisitProcedure", procedures);
            CopyWhere(result, db, "ListProcedure", "ProcedureUid", procedures.Select(p => Uid(p, "ProcedureUid")));
            return result;
        }
    }
}
