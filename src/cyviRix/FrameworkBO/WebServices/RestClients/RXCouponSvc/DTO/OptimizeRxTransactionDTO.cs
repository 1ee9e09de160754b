namespace cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO
{
    /// <summary>
    /// The confirmation of an OptimizeRx coupon transaction, sent as JSON.
    /// </summary>
    public class OptimizeRxTransactionDTO
    {
        public string mode { get; set; }

        public string transactionID { get; set; }
    }
}
