/*
 * Reports whether the save succeeded and whether drug screening should follow.
 */
namespace AppService.Core.Models.FND.History
{
    public class UpdateImmunizationHistoryResponseDto
    {
        public bool IsSuccess { get; set; }
        public bool ShouldRunDrugScreening { get; set; }
    }
}
