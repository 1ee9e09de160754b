/*
 * Maps a visit row onto a typed entity, with navigation to its related records, and provides its
 * factory. Scalar properties read and write the row's columns. GetRelated follows a foreign-key
 * column to one related record, and GetRelatedList gathers the child records keyed by VisitUid.
 * GetLastVisitComment and VisitComplexityVisit build on those child lists. VisitItemCreate creates
 * new child items in the visit's context that already point at the visit.
 */
using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A patient visit (encounter) and its clinical note.
    /// </summary>
    public partial class Visit : EntityObject
    {
        public Visit(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Column name constants, so callers can name the VisitDate column without repeating a
        /// string literal.
        /// </summary>
        public static class FieldNames
        {
            public const string VisitDate = "VisitDate";
        }

        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientCaseUid { get => Get<Guid>(); set => Set(value); }
        public Guid AppointmentUid { get => Get<Guid>(); set => Set(value); }
        public NeoDate VisitDate { get => Get<NeoDate>(); set => Set(value); }
        public Guid VisitTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid ClinicalNoteTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid RenderingProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid SupervisingProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ReferredByProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid HistorianUid { get => Get<Guid>(); set => Set(value); }
        public string HistorianRepName { get => Get<string>(); set => Set(value); }
        public bool IsCompleted { get => Get<bool>(); set => Set(value); }
        public DateTime CompletedDate { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// CompletedDate and CompletedDateNull share one column. The nullable form is the only one
        /// that can report or store a database null, since DateTime cannot hold null.
        /// </summary>
        public DateTime? CompletedDateNull { get => Get<DateTime?>("CompletedDate"); set => Set(value, "CompletedDate"); }
        public Guid ProviderSignatureUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// Each navigation property follows the named foreign-key column of this row. Provider and
        /// RenderingProvider both return a Provider, but they read different columns.
        /// </summary>
        public Patient Patient => GetRelated<Patient>("PatientUid");
        public Account Account => GetRelated<Account>("AccountUid");
        public PatientCase PatientCase => GetRelated<PatientCase>("PatientCaseUid");
        public ListClinicalNoteType ClinicalNoteType => GetRelated<ListClinicalNoteType>("ClinicalNoteTypeUid");
        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public Provider RenderingProvider => GetRelated<Provider>("RenderingProviderUid");
        public ListServiceSite ServiceSite => GetRelated<ListServiceSite>("ServiceSiteUid");
        public ListHistorian Historian => GetRelated<ListHistorian>("HistorianUid");
        public ProviderSignature ProviderSignature => GetRelated<ProviderSignature>("ProviderSignatureUid");

        /// <summary>
        /// These lists gather the child records whose VisitUid column matches this visit.
        /// </summary>
        public IEntityObjectList<VisitComment> VisitCommentVisit => GetRelatedList<VisitComment>("VisitUid");
        public IEntityObjectList<VisitDiagnosis> VisitDiagnosisVisit => GetRelatedList<VisitDiagnosis>("VisitUid");
        public IEntityObjectList<RelVisitMedication> RelVisitMedicationVisit => GetRelatedList<RelVisitMedication>("VisitUid");

        /// <summary>
        /// The visit's complexity (level of care) record, or null.
        /// </summary>
        public VisitComplexity VisitComplexityVisit => GetRelatedList<VisitComplexity>("VisitUid").FirstOrDefault();

        /// <summary>
        /// The visit's latest comment: the one with the highest DisplayOrder, or null.
        /// </summary>
        public VisitComment GetLastVisitComment()
        {
            // The highest DisplayOrder wins, and a later LastModifiedDate breaks a tie. Example:
            // for orders 1, 2, 2 where the second 2 was modified later, that second one is
            // returned. A visit with no comments gives null.
            return VisitCommentVisit.OrderByDescending(c => c.DisplayOrder).ThenByDescending(c => c.LastModifiedDate).FirstOrDefault();
        }

        /// <summary>
        /// Creates an item of this visit in the visit's context, linked to the visit and stamped
        /// as modified now by the given user where the item keeps those columns.
        /// </summary>
        public T VisitItemCreate<T>(string loginName, Guid lastModifiedByUid) where T : EntityObject
        {
            // The item is created through the visit's own Context, so it lives in the same object
            // context as the visit.
            T item = Context.CreateObject<T>();
            // Every type passed as T needs a VisitUid column, because this write is not guarded by
            // a HasColumn check.
            item.SetProperty("VisitUid", VisitUid);
            // The audit columns are optional. These checks let one method serve item types whose
            // tables lack them, and set only the columns that exist.
            if (item.EntityMap.HasColumn("LastModifiedByUid"))
            {
                item.SetProperty("LastModifiedByUid", lastModifiedByUid);
            }
            if (item.EntityMap.HasColumn("LastModifiedDate"))
            {
                // DateTime.Now is local time, not UTC.
                item.SetProperty("LastModifiedDate", DateTime.Now);
            }
            return item;
        }
    }

    public class VisitFactory : ObjectFactory<Visit>
    {
        public VisitFactory(ObjectContext context) : base(context) { }
    }
}
