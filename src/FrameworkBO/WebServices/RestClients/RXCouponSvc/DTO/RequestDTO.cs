namespace FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO
{
    /// <summary>
    /// A request to the coupon service: its JSON data, Base64-encoded.
    /// </summary>
    public class RequestDTO
    {
        public string DataExport { get; set; }
    }
}
