using System;

namespace AppService.Core.Models.FND.History
{
    public class ImmunizationHistoryDto
    {
        public Guid? ImmunizationHistoryId { get; set; }
    }
}
