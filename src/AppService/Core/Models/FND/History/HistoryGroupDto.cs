/*
 * Pairs a history group's Guid with its display name.
 */
using System;

namespace AppService.Core.Models.FND.History
{
    public class HistoryGroupDto
    {
        public Guid HistoryGroupId { get; set; }
        public string Name { get; set; }
    }
}
