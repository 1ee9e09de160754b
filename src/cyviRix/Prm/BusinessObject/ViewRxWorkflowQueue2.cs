/*
 * Exposes one row of the Rx workflow queue, keyed by Uid, holding the patient, the providers, the
 * site, the visit, the SIG, the workflow status and the drug's schedule. Each property reads or
 * writes its column through the base class's Get and Set. The factory builds these entities within
 * a given ObjectContext and adds no members.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A prescription waiting in the Rx workflow queue. ForeignKeyIndex tells the kind: unsent
    /// prescription, refill request or change request.
    /// </summary>
    [Entity(PrimaryKey = "Uid")]
    public partial class ViewRxWorkflowQueue2 : EntityObject
    {
        public ViewRxWorkflowQueue2(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid Uid { get => Get<Guid>(); set => Set(value); }
        public int ForeignKeyIndex { get => Get<int>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public string PatientLastName { get => Get<string>(); set => Set(value); }
        public string PatientFirstName { get => Get<string>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The supervising provider is a separate uid from ProviderUid, and nothing here relates
        /// the two.
        /// </summary>
        public Guid SupervisingProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }
        public Guid RxWorkflowStatusUid { get => Get<Guid>(); set => Set(value); }
        public int FdbMedid { get => Get<int>(); set => Set(value); }
        public int DEASchedule { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// This reads the same DEASchedule column as the int property above, named explicitly
        /// because the property name differs. Typed as int?, it lets a row without a schedule read
        /// as null.
        /// </summary>
        public int? DEAScheduleNull { get => Get<int?>("DEASchedule"); set => Set(value, "DEASchedule"); }
        public bool IsReadyToPrescribe { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Unlike the schedule, the queue time is not nullable here.
        /// </summary>
        public DateTime RxWorkflowQueuedDateTime { get => Get<DateTime>(); set => Set(value); }
    }

    public class ViewRxWorkflowQueue2Factory : ObjectFactory<ViewRxWorkflowQueue2>
    {
        public ViewRxWorkflowQueue2Factory(ObjectContext context) : base(context) { }
    }
}
