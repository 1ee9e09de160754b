// Stand-in for SQL Server: stored procedure LoadViewFindDispensableRFS, the dispensable drugs of the NDCs in a formulary response.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.LoadViewFindDispensable;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ViewFindDispensable rows whose NDC, without dashes and left-padded with zeros to 11
    /// digits, is in @ndclist (11-digit package ids separated by commas).
    /// </summary>
    [StoredProcedure("LoadViewFindDispensableRFS", ResultTable = "ViewFindDispensable")]
    internal sealed class LoadViewFindDispensableRFS : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            if (!db.Data.Tables.Contains("ViewFindDispensable"))
            {
                return new DataTable("ViewFindDispensable");
            }
            var wanted = new HashSet<string>((Text(parameters, "ndclist") ?? string.Empty)
                .Split(',').Select(n => n.Trim()).Where(n => n.Length > 0));
            DataTable result = db.Data.Tables["ViewFindDispensable"].Clone();
            foreach (DataRow row in Rows(db, "ViewFindDispensable").Where(r => wanted.Contains(PackageId(Text(r, "NDC")))))
            {
                result.ImportRow(row);
            }
            return result;
        }

        internal static string PackageId(string ndc)
        {
            return string.IsNullOrEmpty(ndc) ? string.Empty : ndc.Replace("-", string.Empty).PadLeft(11, '0');
        }
    }
}
