// Stand-in for SQL Server: the view dbo.ViewRxWorkflowQueue2 (RelVisitMedication joined to Visit, left joined to Person, MedicationSIG and ViewFindDispensable).
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per unsent prescription (ForeignKeyIndex 0): a visit medication that is neither
    /// prescribed nor deleted, with its visit's patient (and the patient's names), provider,
    /// supervising provider and service site, its MedicationSIG, its e-prescribing status as the
    /// workflow status, ready to prescribe when that status is "queued for transmission", the SIG's
    /// First Databank MEDID, the highest DEA schedule of that MEDID's dispensables (null when none)
    /// and its last change as the time it was queued. Refill and change request messages are not
    /// rows: their Message rows carry the patient but no provider.
    /// </summary>
    [View("ViewRxWorkflowQueue2")]
    internal sealed class ViewRxWorkflowQueue2 : IView
    {
        /// <summary>SystemGuid.eRxQueueForTransmissionStatusUid.</summary>
        internal static readonly Guid QueuedForTransmission = new Guid("D5CFFB92-2740-4995-9069-A79AE0307407");

        public void Fill(Database db, DataTable view)
        {
            ILookup<Guid, DataRow> visits = Rows(db, "Visit").ToLookup(r => Uid(r, "VisitUid"));
            ILookup<Guid, DataRow> persons = Rows(db, "Person").ToLookup(r => Uid(r, "PersonUid"));
            ILookup<Guid, DataRow> medications = Rows(db, "MedicationSIG").ToLookup(r => Uid(r, "MedicationSIGUid"));
            ILookup<int, DataRow> dispensables = Rows(db, "ViewFindDispensable").ToLookup(r => Number(r, "MEDID"));
            foreach (DataRow prescription in Rows(db, "RelVisitMedication").Where(r => !IsSet(r, "Prescribed") && !IsSet(r, "IsDelete")))
            {
                DataRow visit = visits[Uid(prescription, "VisitUid")].FirstOrDefault();
                if (visit == null)
                {
                    continue;
                }
                DataRow patient = persons[Uid(visit, "PatientUid")].FirstOrDefault();
                int medid = Number(medications[Uid(prescription, "MedicationSIGUid")].FirstOrDefault(), "FDB_MEDID");
                int? schedule = medid == 0 ? (int?)null : dispensables[medid].Select(Schedule).Max();
                DataRow row = view.NewRow();
                row["Uid"] = Uid(prescription, "RelVisitMedicationUid");
                row["ForeignKeyIndex"] = 0;
                row["PatientUid"] = Uid(visit, "PatientUid");
                row["PatientLastName"] = SqlValue.ChangeType(Cell(patient, "LastName"), typeof(string));
                row["PatientFirstName"] = SqlValue.ChangeType(Cell(patient, "FirstName"), typeof(string));
                row["ProviderUid"] = Uid(visit, "ProviderUid");
                row["SupervisingProviderUid"] = Uid(visit, "SupervisingProviderUid");
                row["ServiceSiteUid"] = Uid(visit, "ServiceSiteUid");
                row["VisitUid"] = Uid(visit, "VisitUid");
                row["MedicationSIGUid"] = Uid(prescription, "MedicationSIGUid");
                row["RxWorkflowStatusUid"] = Uid(prescription, "eRxStatusUid");
                row["FdbMedid"] = medid;
                row["DEASchedule"] = schedule.HasValue ? (object)schedule.Value : DBNull.Value;
                row["IsReadyToPrescribe"] = Uid(prescription, "eRxStatusUid") == QueuedForTransmission;
                row["RxWorkflowQueuedDateTime"] = SqlValue.ChangeType(Cell(prescription, "LastModifiedDate"), typeof(DateTime));
                view.Rows.Add(row);
            }
        }

        /// <summary>The dispensable's federal DEA class code as a number; null when it is not one.</summary>
        private static int? Schedule(DataRow dispensable)
        {
            string code = Convert.ToString(Cell(dispensable, "FederalDEAClassCode"), CultureInfo.InvariantCulture).Trim();
            return int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out int schedule) ? schedule : (int?)null;
        }

        private static int Number(DataRow row, string column)
        {
            return SqlValue.ChangeType(Cell(row, column), typeof(int)) is int number ? number : 0;
        }
    }
}
