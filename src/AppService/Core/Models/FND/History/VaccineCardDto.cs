/*
 * A patient's vaccine card as of a date, with a pediatric flag, an optional administration id and
 * one item per vaccine type. Vaccines starts empty.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.FND.History
{
    public class VaccineCardDto
    {
        public Guid PatientId { get; set; }
        public DateTime AsOfDate { get; set; }
        public bool IsPediatric { get; set; }
        public Guid? VaccineAdministrationId { get; set; }
        public List<VaccineCardItemDto> Vaccines { get; set; } = new List<VaccineCardItemDto>();
    }
}
