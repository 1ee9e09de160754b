// Stand-in for SQL Server: procedure dbo.GetPRMDBVersion (the schema version of a PRM database).
using System.Collections.Generic;
using System.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>The Version of the database's PRMDBVersion row (shipped with the data); null when there is none.</summary>
    [StoredProcedure("GetPRMDBVersion")]
    internal sealed class GetPRMDBVersion : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            object version = ProcedureRows.Rows(db, "PRMDBVersion").Select(r => ProcedureRows.Cell(r, "Version")).FirstOrDefault();
            return version == null || version is System.DBNull ? null : version;
        }
    }
}
