/*
 * Maps an education document given in a visit onto a typed entity and provides its factory. The
 * row holds the document's bytes and content type, notes, and optional LDM transaction and program
 * ids. It links to the visit by VisitUid and to a medication SIG by MedicationSIGUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An education document given in a visit, such as a drug coupon; Data holds the file.
    /// </summary>
    public partial class VisitEduForm : EntityObject
    {
        public VisitEduForm(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitEduFormUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The raw file bytes. DataContentType states their media type, so the two should be
        /// written together.
        /// </summary>
        public byte[] Data { get => Get<byte[]>(); set => Set(value); }
        public string DataContentType { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public string AddendumNotes { get => Get<string>(); set => Set(value); }
        public int LDM_TransactionId { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// The LDM ids come in pairs: each Null form shares its column and shows a database null
        /// that int cannot hold.
        /// </summary>
        public int? LDM_TransactionIdNull { get => Get<int?>("LDM_TransactionId"); set => Set(value, "LDM_TransactionId"); }
        public int LDM_ProgramId { get => Get<int>(); set => Set(value); }
        public int? LDM_ProgramIdNull { get => Get<int?>("LDM_ProgramId"); set => Set(value, "LDM_ProgramId"); }
    }

    public class VisitEduFormFactory : ObjectFactory<VisitEduForm>
    {
        public VisitEduFormFactory(ObjectContext context) : base(context) { }
    }
}
