namespace AppService.Core.Models.HCCDisease
{
    public class HCC_Dto
    {
        public string Category { get; set; }
    }
}
