namespace FrameworkBO.Util.CreditCard
{
    /// <summary>
    /// The response of the recurring scheduled payments job.
    /// </summary>
    public class RecurringScheduledPaymentsJobResponseType
    {
        public string AuditWorkflowLogUid { get; set; }

        public bool HasErrors { get; set; }

        public int NumPayments { get; set; }

        public int NumPaymentsAppliedToPrm { get; set; }

        public int NumPaymentsAlreadyAppliedToPrm { get; set; }
    }
}
