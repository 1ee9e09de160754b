namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// A text message for the telehealth server to send (Twilio number format, "+1" and ten digits).
    /// </summary>
    public class SMSMessageDto
    {
        public string ProductReferenceId { get; set; }

        public string SalesforceClientId { get; set; }

        public string ToPhoneNumber { get; set; }

        public string Body { get; set; }
    }
}
