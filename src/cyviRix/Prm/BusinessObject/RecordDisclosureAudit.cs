using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class RecordDisclosureAuditBase : EntityObject
    {
        protected RecordDisclosureAuditBase(DataRow row, ObjectContext context) : base(row, context) { }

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
        public IsPortals IsPortal { get => Get<IsPortals>(); set => Set(value); }
        public DisclosureMethods DisclosureMethod { get => Get<DisclosureMethods>(); set => Set(value); }
        public DisclosureTypes DisclosureType { get => Get<DisclosureTypes>(); set => Set(value); }
        public RecipientTypes RecipientType { get => Get<RecipientTypes>(); set => Set(value); }
        public Statuss Status { get => Get<Statuss>(); set => Set(value); }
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
