using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A card transaction that was posted to the practice as a payment: which merchant and
    /// transaction, the scheduled and (for a partial approval) the approved amount, and the payment
    /// it became.
    /// </summary>
    public partial class CreditCardTransactionHistory : EntityObject
    {
        public CreditCardTransactionHistory(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// What posted the payment; stored in SourceOfPayment.
        /// </summary>
        public enum SourceOfPayments : short
        {
            RecurringScheduledPaymentsJob = 1
        }

        public Guid CreditCardTransactionHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
        public string MerchantId { get => Get<string>(); set => Set(value); }
        public int CreditCardTransactionId { get => Get<int>(); set => Set(value); }
        public DateTime TransactionDate { get => Get<DateTime>(); set => Set(value); }
        public bool IsPartialPayment { get => Get<bool>(); set => Set(value); }
        public decimal PartialPaymentAmount { get => Get<decimal>(); set => Set(value); }
        public decimal ScheduledPaymentAmount { get => Get<decimal>(); set => Set(value); }
        public string ConsentType { get => Get<string>(); set => Set(value); }
        public Guid PaymentUid { get => Get<Guid>(); set => Set(value); }
        public short SourceOfPayment { get => Get<short>(); set => Set(value); }
    }

    public class CreditCardTransactionHistoryFactory : ObjectFactory<CreditCardTransactionHistory>
    {
        public CreditCardTransactionHistoryFactory(ObjectContext context) : base(context) { }
    }
}
