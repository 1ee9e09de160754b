namespace Surescripts.RFS
{
    /// <summary>
    /// The formulary coverage of a medication.
    /// </summary>
    public partial class FormularyCoverageType
    {
        public FormularyAndCoverage FormularyAndCoverage { get; set; }
    }
}
