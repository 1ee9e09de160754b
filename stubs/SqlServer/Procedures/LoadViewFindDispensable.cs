// Stand-in for SQL Server: stored procedure LoadViewFindDispensable, the dispensable drug searches (here the equivalent-drug view).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// @viewName 'FindEquivalentDispensableDrug': the ViewFindDispensable rows of the drugs
    /// equivalent to @medid, that is the drugs whose generic (FDB_Dispensable.genericmedid, the drug
    /// itself when it has none) is the generic of @medid. @includeBrandName and
    /// @includeGenericName keep the brand (NameTypeCode 1) and generic (NameTypeCode 2) names;
    /// @maxRows limits the rows (none when not positive). Other views are not served.
    /// </summary>
    [StoredProcedure("LoadViewFindDispensable", ResultTable = "ViewFindDispensable")]
    internal sealed class LoadViewFindDispensable : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            string viewName = Text(parameters, "viewName");
            if (!string.Equals(viewName, "FindEquivalentDispensableDrug", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The SQL Server stand-in serves LoadViewFindDispensable only for the view FindEquivalentDispensableDrug, not " + viewName + ".");
            }

            Dictionary<long, long> generics = Rows(db, "FDB_Dispensable")
                .GroupBy(r => Number(r, "medid"))
                .ToDictionary(g => g.Key, g => Number(g.First(), "genericmedid"));
            Func<long, long> genericOf = medid => generics.TryGetValue(medid, out long g) && g > 0 ? g : medid;
            long wanted = genericOf(Number(parameters, "medid"));
            bool brand = Number(parameters, "includeBrandName") != 0;
            bool generic = Number(parameters, "includeGenericName") != 0;
            long maxRows = Number(parameters, "maxRows");

            if (!db.Data.Tables.Contains("ViewFindDispensable"))
            {
                return new DataTable("ViewFindDispensable");
            }
            DataTable result = db.Data.Tables["ViewFindDispensable"].Clone();
            IEnumerable<DataRow> rows = Rows(db, "ViewFindDispensable")
                .Where(r => genericOf(Number(r, "MEDID")) == wanted)
                .Where(r => (brand && Text(r, "NameTypeCode") == "1") || (generic && Text(r, "NameTypeCode") == "2"));
            foreach (DataRow row in maxRows > 0 ? rows.Take((int)maxRows) : rows)
            {
                result.ImportRow(row);
            }
            return result;
        }

        internal static long Number(DataRow row, string column)
        {
            object value = SqlValue.ChangeType(Cell(row, column), typeof(long));
            return value is long number ? number : 0;
        }

        internal static long Number(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && value != null
                ? Convert.ToInt64(value, CultureInfo.InvariantCulture)
                : 0;
        }

        internal static string Text(DataRow row, string column)
        {
            object value = Cell(row, column);
            return value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        internal static string Text(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }
    }
}
