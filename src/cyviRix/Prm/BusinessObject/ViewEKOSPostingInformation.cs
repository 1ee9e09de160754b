/*
 * Exposes one ledger posting row, keyed by LedgerUid, tied to a superbill procedure and an
 * insurance plan. Its factory builds these entities within a given ObjectContext and adds no
 * members.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A ledger posting of a superbill procedure, as sent to EKOS.
    /// </summary>
    [Entity(PrimaryKey = "LedgerUid")]
    public partial class ViewEKOSPostingInformation : EntityObject
    {
        public ViewEKOSPostingInformation(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid LedgerUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillProcedureUid { get => Get<Guid>(); set => Set(value); }
        public string EntryType { get => Get<string>(); set => Set(value); }
        public int EkosPostingType { get => Get<int>(); set => Set(value); }
        public string PaymentType { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Debit and credit are two separate decimal columns rather than one signed amount, and
        /// this class never combines them into a net value.
        /// </summary>
        public decimal DebitAmt { get => Get<decimal>(); set => Set(value); }
        public decimal CreditAmt { get => Get<decimal>(); set => Set(value); }
        /// <summary>
        /// The two liability columns are plain ints, and this class gives them no meaning or range.
        /// </summary>
        public int DebitLiability { get => Get<int>(); set => Set(value); }
        public int CreditLiability { get => Get<int>(); set => Set(value); }
        public Guid InsurancePlanUid { get => Get<Guid>(); set => Set(value); }
        public DateTime PostingDate { get => Get<DateTime>(); set => Set(value); }
        public DateTime CreatedDateTime { get => Get<DateTime>(); set => Set(value); }
        public Guid ClaimingProviderUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// This holds another ledger row's uid, and this class neither follows nor checks it.
        /// </summary>
        public Guid VoidLedgerUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewEKOSPostingInformationFactory : ObjectFactory<ViewEKOSPostingInformation>
    {
        public ViewEKOSPostingInformationFactory(ObjectContext context) : base(context) { }
    }
}
