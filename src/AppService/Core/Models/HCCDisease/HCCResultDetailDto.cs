/*
 * Pairs a double value with a Dx detail string.
 */
namespace AppService.Core.Models.HCCDisease
{
    public class HCCResultDetailDto
    {
        public double Value { get; set; }
        public string DxDetail { get; set; }
    }
}
