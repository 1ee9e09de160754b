/*
 * Entity wrapper over a DataRow for a medication with its SIG text, drug codes, dates and keys. It
 * resolves its provider, discontinue reason, SIG details and visit links through related lookups.
 * GetMedicationStatus combines the chosen visit link, the discontinue reason, the linked visit's
 * date and the start and stop dates into one MedicationStatus. It tests these in a fixed order,
 * and the first check that matches decides.
 */
using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A prescribed medication with its instructions (SIG).
    /// </summary>
    public partial class MedicationSIG : EntityObject
    {
        public MedicationSIG(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string FullTextSIG { get => Get<string>(); set => Set(value); }
        public string DrugName { get => Get<string>(); set => Set(value); }
        public string NDC { get => Get<string>(); set => Set(value); }
        public string RXNORMCode { get => Get<string>(); set => Set(value); }
        public int FDB_MEDID { get => Get<int>(); set => Set(value); }
        public int FDB_MNID { get => Get<int>(); set => Set(value); }
        public string Route { get => Get<string>(); set => Set(value); }
        public string Strength { get => Get<string>(); set => Set(value); }
        public string StrengthUnits { get => Get<string>(); set => Set(value); }
        public string PotencyUnitCode { get => Get<string>(); set => Set(value); }
        public string AuthorCode { get => Get<string>(); set => Set(value); }
        public bool IsSampleGiven { get => Get<bool>(); set => Set(value); }
        public bool DispenseAsWritten { get => Get<bool>(); set => Set(value); }
        public bool BrandMedicallyNecessary { get => Get<bool>(); set => Set(value); }
        public DateTime? OverallStartDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? OverallStopDate { get => Get<DateTime?>(); set => Set(value); }
        public Guid PharmacyUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid DiscontinueReasonUid { get => Get<Guid>(); set => Set(value); }
        public NeoDate DiscontinueRecordDate { get => Get<NeoDate>(); set => Set(value); }

        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public ListDiscontinueReason DiscontinueReason => GetRelated<ListDiscontinueReason>("DiscontinueReasonUid");
        public IEntityObjectList<SIGDetail> SIGDetailMedicationSIG => GetRelatedList<SIGDetail>("MedicationSIGUid");

        /// <summary>
        /// Null when the medication has no SIGDetail rows.
        /// </summary>
        public SIGDetail FirstSIGDetail => SIGDetailMedicationSIG.FirstOrDefault();

        /// <summary>
        /// Used only by GetMedicationStatus, to find the link that tells whether the medication was
        /// prescribed in a visit.
        /// </summary>
        private IEntityObjectList<RelVisitMedication> VisitMedications => GetRelatedList<RelVisitMedication>("MedicationSIGUid");

        /// <summary>
        /// The medication's state as of the given date: deleted, discontinued (or discontinued
        /// because refilled), entered in the history only, prescribed in a visit on that date,
        /// not started yet, stopped, or active.
        /// </summary>
        public MedicationStatus GetMedicationStatus(DateTime asOfDate)
        {
            // Prefers the first link that is not an addendum and falls back to the first link of
            // any kind, so a medication linked only through addenda still gets a link. With no
            // links at all, the result is null.
            RelVisitMedication prescribed = VisitMedications.FirstOrDefault(m => !m.IsAddendum) ?? VisitMedications.FirstOrDefault();

            if (prescribed != null && prescribed.IsDelete)
            {
                return MedicationStatus.Deleted;
            }

            // This check comes after Deleted but before the no-link case. A history-only
            // medication that has a discontinue reason therefore reports Discontinued, or
            // VisitRefilled for the refilled reason, rather than HistoryPrescribed.
            if (DiscontinueReasonUid != Guid.Empty)
            {
                return DiscontinueReasonUid == SystemGuid.DiscontinueReason_Refilled ? MedicationStatus.VisitRefilled : MedicationStatus.Discontinued;
            }

            if (prescribed == null)
            {
                return MedicationStatus.HistoryPrescribed;
            }

            Visit visit = prescribed.Visit;
            // The DBNull check guards the cast of VisitDate to DateTime. Only the date parts are
            // compared, so a visit late in the day matches an asOfDate from earlier that same day.
            if (visit != null && !visit.IsDBNullValue("VisitDate") && ((DateTime)visit.VisitDate).Date == asOfDate.Date)
            {
                return MedicationStatus.NewOrReorderedThisVisit;
            }

            // Without a start date the date checks below cannot run, so Unknown is returned.
            if (!OverallStartDate.HasValue)
            {
                return MedicationStatus.Unknown;
            }

            // A start on a later day than asOfDate yields Inactive.
            if (OverallStartDate.Value.Date > asOfDate.Date)
            {
                return MedicationStatus.Inactive;
            }

            // A stop date counts only when its day is before asOfDate's day. With start on day 1
            // and stop on day 5, an asOfDate of day 6 gives Stopped_NewerOnList, while day 5 still
            // gives Active_NewerOnList.
            if (OverallStopDate.HasValue && OverallStopDate.Value.Date < asOfDate.Date)
            {
                return MedicationStatus.Stopped_NewerOnList;
            }

            return MedicationStatus.Active_NewerOnList;
        }
    }

    public class MedicationSIGFactory : ObjectFactory<MedicationSIG>
    {
        public MedicationSIGFactory(ObjectContext context) : base(context) { }
    }
}
