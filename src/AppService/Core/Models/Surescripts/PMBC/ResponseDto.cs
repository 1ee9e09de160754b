/*
 * PMBC response: a medications array and a substitute-preferred flag.
 */
namespace AppService.Core.Models.Surescripts.PMBC
{
    public class ResponseDto
    {
        public MedicationDto[] Medications { get; set; }
        public bool IsSubstitutePreferred { get; set; }
    }
}
