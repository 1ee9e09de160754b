/*
 * Collects screening alerts in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace AppService.Core.Models.Medication
{
    public class DrugScreeningResultDto
    {
        public List<DrugScreeningAlertDto> Alerts { get; set; } = new List<DrugScreeningAlertDto>();
    }
}
