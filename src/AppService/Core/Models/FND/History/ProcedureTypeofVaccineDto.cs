/*
 * Links one procedure Guid to vaccine type Guids; the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.FND.History
{
    public class ProcedureTypeofVaccineDto
    {
        public Guid ProcedureId { get; set; }
        public List<Guid> TypeofVaccineIds { get; set; } = new List<Guid>();
    }
}
