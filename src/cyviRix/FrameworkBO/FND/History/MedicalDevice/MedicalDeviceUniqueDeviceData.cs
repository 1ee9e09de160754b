namespace cyviRix.FrameworkBO.FND.History.MedicalDevice
{
    /// <summary>
    /// The parts of a parsed unique device identifier (UDI), as the NLM UDI service returns them.
    /// </summary>
    public class MedicalDeviceUniqueDeviceData
    {
        public string ExpirationDate { get; set; }
        public string UniqueDeviceIdentifier { get; set; }
        public string DeviceIdentifier { get; set; }
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturingDate { get; set; }
        public string IssuingAgency { get; set; }
        public string DonationId { get; set; }
    }
}
