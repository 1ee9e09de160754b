namespace Surescripts.RFS
{
    /// <summary>
    /// A real-time benefit response: what the payer says about each requested medication.
    /// </summary>
    public partial class BenefitResponse
    {
        public BenefitResponseMedicationRequestedInformation[] MedicationRequestedInformation { get; set; }
    }
}
