using FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO;

namespace cyviRix.FrameworkBO.WebServices.RestClients.Interfaces
{
    /// <summary>
    /// The REST client of the coupon service, reached through the Corepoint engine.
    /// </summary>
    public interface IRXCouponServiceRepository
    {
        /// <summary>
        /// The Corepoint endpoint and the environment ("TEST" or "PROD") of the later calls.
        /// </summary>
        void SetUrlAndEnvironment(string baseUrl, string environment);

        /// <summary>
        /// Asks for an offer for the exported prescription; null when the service cannot be
        /// reached or refuses the request.
        /// </summary>
        OfferDTO CorepointRequest(RequestDTO request);

        /// <summary>
        /// The document at the URL; null when it cannot be read.
        /// </summary>
        byte[] GetPDFByteArray(string url);

        /// <summary>
        /// True when the service accepted the OptimizeRx transaction confirmation.
        /// </summary>
        bool OptimizeRxTransactionRequest(RequestDTO request);

        /// <summary>
        /// True when the service accepted the LDM transaction confirmation.
        /// </summary>
        bool LDMTransactionRequest(RequestDTO request);
    }
}
