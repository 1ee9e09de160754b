namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The practice as it registers with the telehealth server.
    /// </summary>
    public class ClientDto
    {
        public string CustomerName { get; set; }

        public string SalesforceClientId { get; set; }

        public string ProductReferenceId { get; set; }

        public string MainPhone { get; set; }

        public string AddressState { get; set; }
    }
}
