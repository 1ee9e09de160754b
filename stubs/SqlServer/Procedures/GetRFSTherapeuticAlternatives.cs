// Stand-in for SQL Server: stored procedure GetRFSTherapeuticAlternatives, the NDCs a formulary check may offer instead of a drug.
using System.Collections.Generic;
using System.Linq;
using static Stubs.SqlServer.Procedures.LoadViewFindDispensable;
using static Stubs.SqlServer.Procedures.LoadViewFindDispensableRFS;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The 11-digit NDCs, separated by commas, of the other drugs that share @medid's generic
    /// (FDB_Dispensable.genericmedid); with @substituteOnly = 1 only the generic names
    /// (NameTypeCode 2). Null when there are none.
    /// </summary>
    [StoredProcedure("GetRFSTherapeuticAlternatives")]
    internal sealed class GetRFSTherapeuticAlternatives : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Dictionary<long, long> generics = Rows(db, "FDB_Dispensable")
                .GroupBy(r => Number(r, "medid"))
                .ToDictionary(g => g.Key, g => Number(g.First(), "genericmedid"));
            long medid = Number(parameters, "medid");
            long GenericOf(long id) => generics.TryGetValue(id, out long g) && g > 0 ? g : id;
            bool substituteOnly = Number(parameters, "substituteOnly") == 1;

            List<string> ndcs = Rows(db, "ViewFindDispensable")
                .Where(r => Number(r, "MEDID") != medid && GenericOf(Number(r, "MEDID")) == GenericOf(medid))
                .Where(r => !substituteOnly || Text(r, "NameTypeCode") == "2")
                .Select(r => PackageId(Text(r, "NDC")))
                .Where(n => n.Length > 0)
                .Distinct()
                .ToList();
            return ndcs.Count == 0 ? null : string.Join(",", ndcs);
        }
    }
}
