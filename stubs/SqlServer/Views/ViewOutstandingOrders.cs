// Stand-in for SQL Server: the view dbo.ViewOutstandingOrders (PatientReferral union the ObservationOrder rows not deleted).
using System;
using System.Collections.Generic;
using System.Data;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// The outstanding orders: a row per ObservationOrder whose IsDelete is not set
    /// (ViewOutstandingOrdersUid is its ObservationOrderUid, ForeignKeyIndex 2: a lab order) and a
    /// row per PatientReferral (its PatientReferralUid, ForeignKeyIndex 1). A uid that is both a
    /// lab order and a referral gives one row, the lab order's.
    /// </summary>
    [View("ViewOutstandingOrders")]
    internal sealed class ViewOutstandingOrders : IView
    {
        private const int Referral = 1;
        private const int LabOrder = 2;

        public void Fill(Database db, DataTable view)
        {
            var added = new HashSet<Guid>();
            foreach (DataRow order in Rows(db, "ObservationOrder"))
            {
                if (!IsSet(order, "IsDelete"))
                {
                    Add(view, added, Uid(order, "ObservationOrderUid"), LabOrder);
                }
            }
            foreach (DataRow referral in Rows(db, "PatientReferral"))
            {
                Add(view, added, Uid(referral, "PatientReferralUid"), Referral);
            }
        }

        private static void Add(DataTable view, HashSet<Guid> added, Guid uid, int foreignKeyIndex)
        {
            if (uid == Guid.Empty || !added.Add(uid))
            {
                return;
            }
            DataRow row = view.NewRow();
            row["ViewOutstandingOrdersUid"] = uid;
            row["ForeignKeyIndex"] = foreignKeyIndex;
            view.Rows.Add(row);
        }
    }
}
