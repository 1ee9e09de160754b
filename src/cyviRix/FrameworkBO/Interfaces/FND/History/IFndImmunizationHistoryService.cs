/*
 * Declares the reads and changes of a patient's immunization history, each done in an
 * ObjectContext the caller passes; most answers come wrapped in a CommandResult.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.FND.History;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.FND.History
{
    /// <summary>
    /// A patient's immunization history: the vaccine card and its entries.
    /// </summary>
    public interface IFndImmunizationHistoryService
    {
        /// <summary>
        /// GetIncompleteImmunizationHistory takes the same patient, visit, pediatric age limit and
        /// optional pediatric and adult vaccine administration ids.
        /// </summary>
        CommandResult<VaccineCardDto> GetImmunizationHistory(ObjectContext objectContext, Guid patientId, Guid visitId, int maxPediatricAge, Guid? pediatricVaccAdminId, Guid? adultVaccAdminId);
        /// <summary>
        /// Takes an optional visit, the acting user, the entries to apply and the restricted visits
        /// list.
        /// </summary>
        CommandResult<UpdateImmunizationHistoryResponseDto> UpdateImmunizationHistory(ObjectContext objectContext, Guid patientId, Guid? visitId, CurrentUserDto userDto, ImmunizationHistoryDto[] updateDtos, List<Guid> restrictedVisits);
        CommandResult<bool> DeleteImmunizationHistory(ObjectContext objContext, Guid patientId, Guid? visitId, CurrentUserDto user, ImmunizationHistoryDeleteDto deleteDto);
        CommandResult<ProcedureTypeofVaccineDto> GetProcedureTypeofVaccines(ObjectContext objContext, Guid procedureId);
        /// <summary>
        /// Returns the entity itself, not a CommandResult.
        /// </summary>
        ImmunizationHistory GetImmunizationHistory(ObjectContext objContext, Guid immzHistId);
        CommandResult<List<Guid>> GetVaccines(ObjectContext objContext, Guid typeofVaccineId);
        CommandResult<VaccineCardDto> GetIncompleteImmunizationHistory(ObjectContext objectContext, Guid patientId, Guid visitId, int maxPediatricAge, Guid? pediatricVaccAdminId, Guid? adultVaccAdminId);
        /// <summary>
        /// The reason comes back through failureMsg alongside the false result.
        /// </summary>
        bool CanRemoveImmunization(ObjectContext context, Guid immunizationHistoryId, Guid? currentVisitId, out string failureMsg);
    }
}
