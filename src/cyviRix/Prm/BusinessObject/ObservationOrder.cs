/*
 * Exposes a lab or observation order row as typed columns. It resolves the row's keys to the
 * visit, procedure, laboratory, observation, attachment type and approving provider. It also lists
 * the result values and attachment groups that point back to the order. The Guid properties hold
 * the keys, and the related properties look up the row that each key names.
 * ObservationOrderFactory creates these objects within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A lab or observation order and its result.
    /// </summary>
    public partial class ObservationOrder : EntityObject
    {
        public ObservationOrder(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ObservationOrderUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitProcedureUid { get => Get<Guid>(); set => Set(value); }
        public Guid LaboratoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationUid { get => Get<Guid>(); set => Set(value); }
        public Guid AttachmentTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid CaseTypePhaseUid { get => Get<Guid>(); set => Set(value); }
        public Guid OrderProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ApproveProviderUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Result status; 7 means the result was viewed.
        /// </summary>
        public int ResultStatusID { get => Get<int>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public string AbnormalFlagCode { get => Get<string>(); set => Set(value); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The order, receive, perform, result and approval times are nullable and ExtractDateTime
        /// is not, so only the first five can report an unset value.
        /// </summary>
        public DateTime? OrderDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime ExtractDateTime { get => Get<DateTime>(); set => Set(value); }
        public DateTime? ReceiveDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? PerformDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? ResultDateTime { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? ApproveDate { get => Get<DateTime?>(); set => Set(value); }

        /// <summary>
        /// Each related property passes the name of a key column on this row to GetRelated. The
        /// string must match the column exactly, and a renamed column breaks the lookup without any
        /// compile error.
        /// </summary>
        public Visit Visit => GetRelated<Visit>("VisitUid");
        public VisitProcedure VisitProcedure => GetRelated<VisitProcedure>("VisitProcedureUid");
        public ListLaboratory Laboratory => GetRelated<ListLaboratory>("LaboratoryUid");
        public ListObservation Observation => GetRelated<ListObservation>("ObservationUid");
        public ListAttachmentType AttachmentType => GetRelated<ListAttachmentType>("AttachmentTypeUid");
        public Provider ApproveProvider => GetRelated<Provider>("ApproveProviderUid");

        /// <summary>
        /// These child lists are found through the ObservationOrderUid column of ObservationValue
        /// and RelAttachmentGroup rows, the reverse direction of the lookups above.
        /// </summary>
        public IEntityObjectList<ObservationValue> ObservationValueObservationOrder => GetRelatedList<ObservationValue>("ObservationOrderUid");
        public IEntityObjectList<RelAttachmentGroup> RelAttachmentGroupObservationOrder => GetRelatedList<RelAttachmentGroup>("ObservationOrderUid");
    }

    public class ObservationOrderFactory : ObjectFactory<ObservationOrder>
    {
        public ObservationOrderFactory(ObjectContext context) : base(context) { }
    }
}
