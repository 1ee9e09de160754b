namespace Surescripts.RFS
{
    /// <summary>
    /// The formulary status and coverage factors of a medication.
    /// </summary>
    public partial class FormularyAndCoverage
    {
        public CoverageFactors CoverageFactors { get; set; }
    }
}
