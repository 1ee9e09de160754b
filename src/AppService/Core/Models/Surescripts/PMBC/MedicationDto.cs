/*
 * PMBC medication holding only its alternative type; the class makes it settable, while the
 * interface exposes only a getter.
 */
using AppService.Core.Models.Surescripts.Medication;

namespace AppService.Core.Models.Surescripts.PMBC
{
    public class MedicationDto : CyviRixtionAlternative
    {
        public MedicationAlternativeTypeEnum MedicationAlternativeType { get; set; }
    }
}
