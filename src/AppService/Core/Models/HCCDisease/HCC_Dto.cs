/*
 * Holds an HCC category, a Code10 string and a description.
 */
namespace AppService.Core.Models.HCCDisease
{
    public class HCC_Dto
    {
        public string Category { get; set; }
        public string Code10 { get; set; }
        public string Description { get; set; }
    }
}
