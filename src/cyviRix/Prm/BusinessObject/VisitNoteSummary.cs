/*
 * Maps one row of the appointment queue's visit-note listing onto a typed entity and provides its
 * factory. The row gives a visit's appointment, patient name, note type name, completion flag and
 * date for display.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A visit note of an appointment, as the appointment queue shows it.
    /// </summary>
    [Entity(PrimaryKey = "VisitUid")]
    public partial class VisitNoteSummary : EntityObject
    {
        public VisitNoteSummary(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// The Entity attribute makes VisitUid the key, so the listing has one summary per visit.
        /// </summary>
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid AppointmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public string PatientName { get => Get<string>(); set => Set(value); }
        public Guid ClinicalNoteTypeUid { get => Get<Guid>(); set => Set(value); }
        public string ClinicalNoteType { get => Get<string>(); set => Set(value); }
        public bool IsCompleted { get => Get<bool>(); set => Set(value); }
        public NeoDate VisitDate { get => Get<NeoDate>(); set => Set(value); }
    }

    public class VisitNoteSummaryFactory : ObjectFactory<VisitNoteSummary>
    {
        public VisitNoteSummaryFactory(ObjectContext context) : base(context) { }
    }
}
