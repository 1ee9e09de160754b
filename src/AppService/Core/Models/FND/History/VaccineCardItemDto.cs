/*
 * One vaccine type on a vaccine card, whose doses are ImmunizationHistoryDto entries; Doses starts
 * empty, not null.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.FND.History
{
    public class VaccineCardItemDto
    {
        public Guid? TypeofVaccineId { get; set; }
        public string TypeofVaccineName { get; set; }
        public List<ImmunizationHistoryDto> Doses { get; set; } = new List<ImmunizationHistoryDto>();
    }
}
