namespace Surescripts.RFS
{
    /// <summary>
    /// An alternative to a requested medication, with its pricing and coverage.
    /// </summary>
    public partial class BenefitResponseMedicationRequestedInformationAlternativeMedicationInformation
    {
        public PatientSpecificPricingCoverage[] PatientSpecificPricingCoverages { get; set; }

        public MedicationType AlternativeMedication { get; set; }

        public FormularyCoverageType RepresentativeFormularyCoverage { get; set; }
    }
}
