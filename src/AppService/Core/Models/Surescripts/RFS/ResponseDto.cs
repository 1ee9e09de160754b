/*
 * RFS response shaped like the PMBC one, plus a nullable HasFormulary flag.
 */
namespace AppService.Core.Models.Surescripts.RFS
{
    public class ResponseDto
    {
        public MedicationDto[] Medications { get; set; }
        public bool IsSubstitutePreferred { get; set; }
        public bool? HasFormulary { get; set; }
    }
}
