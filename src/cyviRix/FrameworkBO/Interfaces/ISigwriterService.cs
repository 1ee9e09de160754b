using System;
using System.Collections.Generic;
using AppService.Core.Models.Medication;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// The prescription (SIG) writer's lookups and edits.
    /// </summary>
    public interface ISigwriterService
    {
        /// <summary>
        /// The active providers who may write a prescription of the given kind.
        /// </summary>
        List<Provider> GetAuthorizedPrescriberList(ObjectContext objectContext, SigWriterType type);

        /// <summary>
        /// Ends the SIG on the given date.
        /// </summary>
        void SetEndDate(MedicationSIG medicationSIG, DateTime endDate);
    }
}
