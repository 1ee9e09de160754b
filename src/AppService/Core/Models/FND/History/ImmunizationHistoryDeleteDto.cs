/*
 * Identifies an immunization history entry to delete, with a reason string.
 */
using System;

namespace AppService.Core.Models.FND.History
{
    public class ImmunizationHistoryDeleteDto
    {
        public Guid ImmunizationHistoryId { get; set; }
        public string Reason { get; set; }
    }
}
