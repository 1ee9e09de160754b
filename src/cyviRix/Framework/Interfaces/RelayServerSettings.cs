namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Azure relay connection settings that override those of the Mobile service configuration.
    /// </summary>
    public class RelayServerSettings
    {
        public bool ServiceBusHostEnabled { get; set; }

        public string RelayAuthIssuerName { get; set; }

        public string RelayAuthIssuerSecret { get; set; }

        public string RelayHostUrl { get; set; }
    }
}
