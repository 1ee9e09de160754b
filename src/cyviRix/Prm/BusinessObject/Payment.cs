using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A payment received from an account responsible party or a corporation, posted into an AR
    /// batch.
    /// </summary>
    public partial class Payment : EntityObject
    {
        public Payment(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PaymentUid { get => Get<Guid>(); set => Set(value); }
        public Guid ARBatchUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
        public Guid CorporationUid { get => Get<Guid>(); set => Set(value); }
        public Guid PaymentTypeUid { get => Get<Guid>(); set => Set(value); }
        public decimal Amount { get => Get<decimal>(); set => Set(value); }
        public DateTime PaymentDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// The payer's reference, such as the card transaction id.
        /// </summary>
        public string Reference { get => Get<string>(); set => Set(value); }

        public string Description { get => Get<string>(); set => Set(value); }
        public string CardType { get => Get<string>(); set => Set(value); }
    }

    public class PaymentFactory : ObjectFactory<Payment>
    {
        public PaymentFactory(ObjectContext context) : base(context) { }
    }
}
