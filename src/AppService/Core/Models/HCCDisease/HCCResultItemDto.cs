/*
 * One category row holding current-year and active-history details of the same shape.
 */
namespace AppService.Core.Models.HCCDisease
{
    public class HCCResultItemDto
    {
        public string CategoryName { get; set; }
        public HCCResultDetailDto CurrentYear { get; set; }
        public HCCResultDetailDto ActiveHistory { get; set; }
    }
}
