/*
 * Interface whose sole member reads MedicationAlternativeType; both MedicationDto classes
 * implement it.
 */
namespace AppService.Core.Models.Surescripts.Medication
{
    public interface CyviRixtionAlternative
    {
        MedicationAlternativeTypeEnum MedicationAlternativeType { get; }
    }
}
