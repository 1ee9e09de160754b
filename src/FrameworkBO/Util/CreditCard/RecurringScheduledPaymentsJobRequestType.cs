using System;

namespace FrameworkBO.Util.CreditCard
{
    /// <summary>
    /// The request of the recurring scheduled payments job: the date whose payments are applied,
    /// and the user whose AR batch receives them.
    /// </summary>
    public class RecurringScheduledPaymentsJobRequestType
    {
        public DateTime Date { get; set; }

        public string DefaultBatchUserUid { get; set; }
    }
}
