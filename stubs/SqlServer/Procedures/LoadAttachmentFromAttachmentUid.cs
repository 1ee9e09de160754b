// Stand-in for SQL Server: stored procedure LoadAttachmentFromAttachmentUid, the attachment group of one attachment.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The rows of the attachment group that holds the attachment @guid, as
    /// LoadAttachmentFromAttachmentGroupUid returns them; nothing for an unknown attachment.
    /// </summary>
    [StoredProcedure("LoadAttachmentFromAttachmentUid", ResultTable = "RelAttachmentGroup")]
    internal sealed class LoadAttachmentFromAttachmentUid : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataRow attachment = RowsWhere(db, "Attachment", "AttachmentUid", new[] { UidParameter(parameters, "guid") }).FirstOrDefault();
            return attachment == null
                ? new DataSet()
                : LoadAttachmentFromAttachmentGroupUid.AttachmentGroupRows(db, Uid(attachment, "AttachmentGroupUid"));
        }
    }
}
