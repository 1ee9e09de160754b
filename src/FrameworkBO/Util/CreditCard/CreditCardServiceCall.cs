namespace FrameworkBO.Util.CreditCard
{
    /// <summary>
    /// The card gateway calls that a credit card service method can make.
    /// </summary>
    public enum CreditCardServiceCall
    {
        /// <summary>
        /// Queries card transactions.
        /// </summary>
        cardClient_Transaction_Query,

        /// <summary>
        /// Queries the recurring schedule payments to apply to the practice.
        /// </summary>
        cardClient_ApplyRecurringSchedulePayments
    }
}
