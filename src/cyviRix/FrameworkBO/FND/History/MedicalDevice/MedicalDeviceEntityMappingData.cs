/*
 * Bundles the data used when mapping patient device history: a history DTO, an optional visit
 * date, and a Guid-to-DateTime map that the constructor creates empty, so callers can add entries
 * without a null check.
 */
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.Repositories.Models;

namespace cyviRix.FrameworkBO.FND.History.MedicalDevice
{
    public class MedicalDeviceEntityMappingData
    {
        #region Properties

        public PatientMedicalDeviceHistoryDto PatientMedicalDeviceHistoryDto { get; set; }

        public DateTime? VisitDate { get; set; }

        public Dictionary<Guid, DateTime> GroupCreatedDates { get; set; }
        #region Constructors

        public MedicalDeviceEntityMappingData()
        {
            this.GroupCreatedDates = new Dictionary<Guid, DateTime>();
        }

        #endregion

        #endregion
    }
}
