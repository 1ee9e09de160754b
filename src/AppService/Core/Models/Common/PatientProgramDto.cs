/*
 * Names a patient program by its Guid, display name and external id.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class PatientProgramDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
    }
}
