/*
 * Records a disclosure of patient information as an audit row. RecordDisclosureAuditBase carries
 * the columns and nested enums that type the coded columns for portal, method, disclosure type,
 * recipient type and status; RecordDisclosureAudit is the concrete entity the factory works with.
 * Several facts are stored twice, once as a uid and once as text, such as who disclosed and the
 * reason.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class RecordDisclosureAuditBase : EntityObject
    {
        protected RecordDisclosureAuditBase(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Each nested enum names one stored code: IsPortals.No is 0, and the other enums' single
        /// values are 1.
        /// </summary>
        public enum IsPortals
        {
            No = 0
        }

        public enum DisclosureMethods
        {
            Paper = 1
        }

        public enum DisclosureTypes
        {
            PatientInformation = 1
        }

        public enum RecipientTypes
        {
            MRNPatientRelease = 1
        }

        public enum Statuss
        {
            OpenDisclosure = 1
        }

        public Guid RecordDisclosureAuditUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Typed as the IsPortals enum rather than bool; its only named value is No.
        /// </summary>
        public IsPortals IsPortal { get => Get<IsPortals>(); set => Set(value); }
        public DisclosureMethods DisclosureMethod { get => Get<DisclosureMethods>(); set => Set(value); }
        public DisclosureTypes DisclosureType { get => Get<DisclosureTypes>(); set => Set(value); }
        public RecipientTypes RecipientType { get => Get<RecipientTypes>(); set => Set(value); }
        public Statuss Status { get => Get<Statuss>(); set => Set(value); }
        public Guid DisclosedByUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Stored as text next to DisclosedByUid; nothing here fills it from the uid.
        /// </summary>
        public string DisclosedBy { get => Get<string>(); set => Set(value); }
        public DateTime DisclosureDate { get => Get<DateTime>(); set => Set(value); }
        public DateTime RequestedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public string DisclosedTo { get => Get<string>(); set => Set(value); }
        public string DisclosedToDescription { get => Get<string>(); set => Set(value); }
        public string DisclosureDescription { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The reason is kept both as text and as DisclosureReasonUid; neither is derived from the
        /// other here.
        /// </summary>
        public string DisclosureReason { get => Get<string>(); set => Set(value); }
        public Guid DisclosureReasonUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Read together with RecipientType, which gives the kind of recipient this uid refers to.
        /// </summary>
        public Guid DisclosureRecipientUid { get => Get<Guid>(); set => Set(value); }
        public string DocumentName { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// A record of patient information disclosed to someone.
    /// </summary>
    public partial class RecordDisclosureAudit : RecordDisclosureAuditBase
    {
        public RecordDisclosureAudit(DataRow row, ObjectContext context) : base(row, context) { }
    }

    public class RecordDisclosureAuditFactory : ObjectFactory<RecordDisclosureAudit>
    {
        public RecordDisclosureAuditFactory(ObjectContext context) : base(context) { }
    }
}
