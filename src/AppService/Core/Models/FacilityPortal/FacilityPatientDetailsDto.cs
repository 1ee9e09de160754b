/*
 * Patient details for the facility portal: id and names, the provider and service site as nested
 * DTOs, and a patient program list.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Common;

namespace AppService.Core.Models.FacilityPortal
{
    public class FacilityPatientDetailsDto
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public ProviderDto Provider { get; set; }
        public ServiceSiteDto ServiceSite { get; set; }
        public List<PatientProgramDto> PatientPrograms { get; set; }
    }
}
