/*
 * HCC disease report for one year, holding the year as both a string and an int, version,
 * description, a total row and per-category rows.
 */
namespace AppService.Core.Models.HCCDisease
{
    public class HCCDiseaseReportDto
    {
        public string ReportYear { get; set; }
        public int Year { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public HCCResultItemDto HCCDiseaseTotal { get; set; }
        public HCCResultItemDto[] DiseaseResultItem { get; set; }
    }
}
