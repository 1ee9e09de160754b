namespace cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO
{
    /// <summary>
    /// The confirmation of one program of an LDM coupon transaction, sent as JSON.
    /// </summary>
    public class LdmTransactionDTO
    {
        public string mode { get; set; }

        public string transactionID { get; set; }

        public string programID { get; set; }
    }
}
