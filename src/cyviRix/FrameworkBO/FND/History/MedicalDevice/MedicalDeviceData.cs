namespace cyviRix.FrameworkBO.FND.History.MedicalDevice
{
    /// <summary>
    /// The fields of a device record of the FDA's Global Unique Device Identification Database (GUDID).
    /// </summary>
    public class MedicalDeviceData
    {
        public string DeviceName { get; set; }
        public string DeviceDescription { get; set; }
        public string MriSafetyStatus { get; set; }
        public string ContainsNaturalRubberLatex { get; set; }
        public string CompanyName { get; set; }
        public string BrandName { get; set; }
        public string ModelNumber { get; set; }
        public string DeviceHctp { get; set; }
    }
}
