namespace Surescripts.RFS
{
    /// <summary>
    /// A requested medication with its pricing per pharmacy, its formulary coverage and its alternatives.
    /// </summary>
    public partial class BenefitResponseMedicationRequestedInformation
    {
        public PatientSpecificPricingCoverage[] PatientSpecificPricingCoverages { get; set; }

        public BenefitResponseMedicationRequestedInformationAlternativeMedicationInformation[] AlternativeMedicationInformation { get; set; }

        public MedicationType MedicationRequested { get; set; }

        public FormularyCoverageType RepresentativeFormularyCoverage { get; set; }
    }
}
