// Stand-in for SQL Server: stored procedure LoadAttachmentFromAttachmentGroupUid, an attachment group with its links, attachments and type.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The RelAttachmentGroup rows of the group @guid, then the AttachmentGroup row, its Attachment
    /// rows and its ListAttachmentType. Nothing when no link row names the group.
    /// </summary>
    [StoredProcedure("LoadAttachmentFromAttachmentGroupUid", ResultTable = "RelAttachmentGroup")]
    internal sealed class LoadAttachmentFromAttachmentGroupUid : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            return AttachmentGroupRows(db, UidParameter(parameters, "guid"));
        }

        /// <summary>The rows of one attachment group, as the two attachment procedures return them.</summary>
        internal static DataSet AttachmentGroupRows(Database db, Guid attachmentGroupUid)
        {
            var result = new DataSet();
            List<DataRow> links = RowsWhere(db, "RelAttachmentGroup", "AttachmentGroupUid", new[] { attachmentGroupUid });
            if (links.Count == 0)
            {
                return result;
            }
            Copy(result, db, "RelAttachmentGroup", links);
            List<DataRow> groups = RowsWhere(db, "AttachmentGroup", "AttachmentGroupUid", new[] { attachmentGroupUid });
            Copy(result, db, "AttachmentGroup", groups);
            CopyWhere(result, db, "Attachment", "AttachmentGroupUid", new[] { attachmentGroupUid });
            CopyWhere(result, db, "ListAttachmentType", "AttachmentTypeUid", groups.Select(g => Uid(g, "AttachmentTypeUid")));
            return result;
        }
    }
}
