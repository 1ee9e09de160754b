namespace Surescripts.RFS
{
    /// <summary>
    /// The coverage conditions of a medication, such as the drugs to try first.
    /// </summary>
    public partial class CoverageFactors
    {
        public StepDrug[] StepDrug { get; set; }
    }
}
