namespace Surescripts.RFS
{
    /// <summary>
    /// The patient's price and coverage of a medication at one pharmacy.
    /// </summary>
    public partial class PatientSpecificPricingCoverage
    {
        public PharmacyType Pharmacy { get; set; }
    }
}
