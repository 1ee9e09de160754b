namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The registration of one practice database, as a hosted service needs it.
    /// </summary>
    public class RegistrationInfoDto
    {
        public string CustomerNumber { get; set; }

        public bool IsTestLicense { get; set; }

        public string CustomerName { get; set; }

        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        public bool IsJobEngineRunning { get; set; }
    }
}
