namespace FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO
{
    /// <summary>
    /// The coupon service's answer: an OptimizeRx offer, an LDM offer, both or neither.
    /// </summary>
    public class OfferDTO
    {
        public OptimizeRxOffer optimizeRX { get; set; }

        public LDMOffer ldm { get; set; }

        /// <summary>
        /// An OptimizeRx coupon: where its PDF is, the transaction to confirm and the pharmacy
        /// billing numbers (BIN, group, PCN).
        /// </summary>
        public class OptimizeRxOffer
        {
            public string PDFURL { get; set; }

            public string TransactionID { get; set; }

            public string BinNumber { get; set; }

            public string GroupNumber { get; set; }

            public string PCN { get; set; }
        }
    }
}
