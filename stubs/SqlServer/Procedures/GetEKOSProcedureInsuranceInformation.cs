// Stand-in for SQL Server: stored procedure GetEKOSProcedureInsuranceInformation, the policies a superbill procedure is billed to, for EKOS.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ViewEKOSInsuranceInformation rows of the person @PersonUid for the policies that the
    /// superbill of procedure @SuperbillProcedureUid bills: the person insurance plans of its
    /// current primary, secondary and tertiary account insurances, in that order (a view row's Uid
    /// is its PersonInsurancePlanUid).
    /// </summary>
    [StoredProcedure("GetEKOSProcedureInsuranceInformation", ResultTable = "ViewEKOSInsuranceInformation")]
    internal sealed class GetEKOSProcedureInsuranceInformation : IStoredProcedure
    {
        private const string View = "ViewEKOSInsuranceInformation";

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid personUid = Uid(parameters.TryGetValue("PersonUid", out object person) ? person : null);
            Guid procedureUid = Uid(parameters.TryGetValue("SuperbillProcedureUid", out object procedure) ? procedure : null);
            if (!db.Data.Tables.Contains(View))
            {
                return new DataTable(View);
            }
            DataTable view = db.Data.Tables[View];
            DataTable result = view.Clone();

            DataRow procedureRow = Find(db, "SuperbillProcedure", "SuperbillProcedureUid", procedureUid);
            DataRow superbill = Find(db, "Superbill", "SuperbillUid", Uid(Cell(procedureRow, "SuperbillUid")));
            foreach (string column in new[] { "CurrentPrimaryAccountInsuranceUid", "CurrentSecondaryAccountInsuranceUid", "CurrentTertiaryAccountInsuranceUid" })
            {
                DataRow accountInsurance = Find(db, "AccountInsurance", "AccountInsuranceUid", Uid(Cell(superbill, column)));
                Guid personInsurancePlanUid = Uid(Cell(accountInsurance, "PersonInsurancePlanUid"));
                if (personInsurancePlanUid == Guid.Empty)
                {
                    continue;
                }
                foreach (DataRow row in Rows(db, View)
                    .Where(r => Uid(r["PersonUid"]) == personUid && Uid(r["Uid"]) == personInsurancePlanUid))
                {
                    result.ImportRow(row);
                }
            }
            return result;
        }

        private static DataRow Find(Database db, string table, string key, Guid uid)
        {
            return uid == Guid.Empty ? null : Rows(db, table).FirstOrDefault(r => Uid(Cell(r, key)) == uid);
        }

        private static Guid Uid(object value)
        {
            object uid = SqlValue.ChangeType(value ?? DBNull.Value, typeof(Guid));
            return uid is Guid guid ? guid : Guid.Empty;
        }
    }
}
