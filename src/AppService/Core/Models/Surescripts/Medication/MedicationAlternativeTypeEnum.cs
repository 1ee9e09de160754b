/*
 * Alternative kinds: Selected 0, Substitute 1, GenericSubstitute 2.
 */
namespace AppService.Core.Models.Surescripts.Medication
{
    public enum MedicationAlternativeTypeEnum
    {
        Selected,
        Substitute,
        GenericSubstitute
    }
}
