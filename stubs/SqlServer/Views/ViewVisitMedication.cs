// Stand-in for SQL Server: the view dbo.ViewVisitMedication (RelVisitMedication left joined to ListPharmacy, MasterPharmacy, ListPharmacyClearinghouse and its NEWRX TransmissionOutbound).
using System;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per visit medication with its e-prescribing tracking: its pharmacy (uid and name),
    /// the name of the clearinghouse of the pharmacy's directory entry, "Yes" as ReadyToPrescribe
    /// when its e-prescribing status is "queued for transmission", and, when an outbound NEWRX
    /// transmission was queued for it (the newest one), Successful (false when the medication's
    /// Status is Rejected) and the transmission's description as ePrescribed. SendResponse is the
    /// medication's StatusMessage.
    /// </summary>
    [View("ViewVisitMedication")]
    internal sealed class ViewVisitMedication : IView
    {
        /// <summary>RelVisitMedication.Statuss.Rejected.</summary>
        private const int Rejected = 3;

        public void Fill(Database db, DataTable view)
        {
            ILookup<Guid, DataRow> pharmacies = Rows(db, "ListPharmacy").ToLookup(r => Uid(r, "PharmacyUid"));
            ILookup<Guid, DataRow> directory = Rows(db, "MasterPharmacy").ToLookup(r => Uid(r, "MasterPharmacyUid"));
            ILookup<Guid, DataRow> clearinghouses = Rows(db, "ListPharmacyClearinghouse").ToLookup(r => Uid(r, "PharmacyClearinghouseUid"));
            ILookup<Guid, DataRow> transmissions = Rows(db, "TransmissionOutbound")
                .Where(r => Equals(Cell(r, "TransmissionType"), "NEWRX"))
                .OrderByDescending(r => Time(r, "LastModifiedDate") ?? DateTime.MinValue)
                .ToLookup(r => Uid(r, "ForeignObjectUid"));
            foreach (DataRow medication in Rows(db, "RelVisitMedication"))
            {
                Guid medicationUid = Uid(medication, "RelVisitMedicationUid");
                DataRow pharmacy = Find(pharmacies, Uid(medication, "PharmacyUid"));
                DataRow master = Find(directory, Uid(pharmacy, "MasterPharmacyUid"));
                DataRow clearinghouse = Find(clearinghouses, Uid(master, "PharmacyClearinghouseUid"));
                DataRow transmission = Find(transmissions, medicationUid);
                DataRow row = view.NewRow();
                row["RelVisitMedicationUid"] = medicationUid;
                row["PharmacyUid"] = SqlValue.ChangeType(Cell(medication, "PharmacyUid"), typeof(Guid));
                row["Pharmacy"] = SqlValue.ChangeType(Cell(pharmacy, "Name"), typeof(string));
                row["ClearingHouse"] = SqlValue.ChangeType(Cell(clearinghouse, "Name"), typeof(string));
                row["ReadyToPrescribe"] = Uid(medication, "eRxStatusUid") == ViewRxWorkflowQueue2.QueuedForTransmission ? "Yes" : (object)DBNull.Value;
                row["Successful"] = transmission == null
                    ? DBNull.Value
                    : (object)!Equals(SqlValue.ChangeType(Cell(medication, "Status"), typeof(int)), Rejected);
                row["ePrescribed"] = SqlValue.ChangeType(Cell(transmission, "Description"), typeof(string));
                row["SendResponse"] = SqlValue.ChangeType(Cell(medication, "StatusMessage"), typeof(string));
                view.Rows.Add(row);
            }
        }

        /// <summary>The first row of that uid; null for Guid.Empty (a null key joins nothing).</summary>
        private static DataRow Find(ILookup<Guid, DataRow> rows, Guid uid)
        {
            return uid == Guid.Empty ? null : rows[uid].FirstOrDefault();
        }
    }
}
