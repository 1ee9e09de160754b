/*
 * Provides the immunization history operations by handing work to two helpers that the constructor
 * builds: one for create, update, delete and lookups, and one that builds vaccine cards. The two
 * card reads call the same builder and differ only in the final boolean they pass. Update and
 * delete persist through the caller's ObjectContext, calling SaveChanges only after the helper
 * reports success. A batch update saves once, after every entry has been handled. The remaining
 * methods pass straight through to the helper, some after a check on their arguments.
 */
using System;
using System.Collections.Generic;

using AutoMapper;

using Neo.Core;

using cyviRix.Framework.Interfaces;

using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Interfaces.FND.History;

using AppService.Core.Models.FND.History;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;

using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Interfaces.FNDManager;

namespace cyviRix.FrameworkBO.FND.History
{
    public class FndImmunizationHistoryService : IFndImmunizationHistoryService
    {
        private readonly IAutoTypeMapper<ImmunizationHistory, ImmunizationHistoryDto> _immzHistoryToDtoMapper;
        private readonly IFndPatientHistoryFactory _fndPatientHistoryFactory;
        private readonly IAuditService _auditService;

        private IVisitProcedureService _visitProcedureService;

        private FndImmunizationHistoryUtil _utils;
        private FndVaccineCardUtil _vaccineCard;

        public FndImmunizationHistoryService(
            IAutoTypeMapper<ImmunizationHistory, ImmunizationHistoryDto> immzHistoryToDtoMapper,
            IFndPatientHistoryFactory fndPatientHistoryFactory,
            IVisitProcedureService visitProcedureService,
            IAuditService auditService)
            
        {
            _fndPatientHistoryFactory = fndPatientHistoryFactory;
            _immzHistoryToDtoMapper = immzHistoryToDtoMapper;
            _visitProcedureService = visitProcedureService;

            _utils = new FndImmunizationHistoryUtil();
            // The card builder gets the same injected mapper as this service, so both convert
            // ImmunizationHistory to ImmunizationHistoryDto the same way.
            _vaccineCard = new FndVaccineCardUtil(_immzHistoryToDtoMapper);
            _auditService = auditService;
        }


        public CommandResult<VaccineCardDto> GetImmunizationHistory(ObjectContext objectContext, Guid patientId, Guid visitId, int maxPediatricAge, 
            Guid? pediatricVaccAdminId, Guid? adultVaccAdminId)
        {
            // Passes false as the last argument; GetIncompleteImmunizationHistory is identical
            // except that it passes true.
            var result = _vaccineCard.CreateVaccineCard(objectContext, patientId, visitId, maxPediatricAge, pediatricVaccAdminId, 
                adultVaccAdminId, false);
            return result;
        }

        public CommandResult<UpdateImmunizationHistoryResponseDto> UpdateImmunizationHistory(ObjectContext objectContext, Guid patientId, 
            Guid? visitId, CurrentUserDto userDto, ImmunizationHistoryDto[] updateDtos, List<Guid> restrictedVisits)
        {
            var response = new UpdateImmunizationHistoryResponseDto();

            // Arguments are checked before anything touches the context, and the update list is
            // checked first. A patient id equal to Guid.Empty is rejected even though the message
            // speaks of null.
            if (updateDtos == null)
            {
                return CommandResult.Failure<UpdateImmunizationHistoryResponseDto>(
                    "Invalid parameter, 'updateDtos'. Cannot be null!");
            }

            if (patientId == Guid.Empty)
            {
                return CommandResult.Failure<UpdateImmunizationHistoryResponseDto>(
                    "Invalid argument, 'patientId'. Cannot be null!");
            }

            response.IsSuccess = true;
            response.ShouldRunDrugScreening = false;

            string errorDesc = string.Empty;

            // Entries are handled in array order: a DTO with no ImmunizationHistoryId is created
            // (the create path also gets the user, the restricted visits and the visit procedure
            // service), and any other DTO updates an existing record. An empty array skips the
            // loop, still saves, and returns success with ShouldRunDrugScreening false.
            foreach (var updateDto in updateDtos)
            {
                var resultDetail = new ImmunizationResultDetail();
                //the updateDto is new history record
                if (updateDto.ImmunizationHistoryId == null)
                {
                    resultDetail = _utils.CreateHistory(objectContext, patientId,  updateDto,
                        visitId, userDto, restrictedVisits, _visitProcedureService);
                }
                else
                {
                    resultDetail = _utils.UpdateHistory(objectContext, patientId, visitId, updateDto);
                }

                if (!resultDetail.Success)
                {
                    // The first failing entry ends the batch: later entries are not processed, and
                    // only that entry's error description is returned.
                    response.IsSuccess = false;
                    errorDesc = resultDetail.ErrorDescription;
                    break;
                }
                else
                {
                    // The flag is true when a returned history has no visit procedure, or its
                    // procedure's FDB_MEDID is not 0. A null Procedure also counts, because null
                    // != 0 is true. For example, FDB_MEDID 0 gives false, while 1234 or no
                    // procedure gives true. Once an entry of the batch sets it, it stays set.
                    response.ShouldRunDrugScreening = response.ShouldRunDrugScreening || resultDetail.ImmzHist.Exists(history =>
                    {
                        if (history.VisitProcedure == null)
                        {
                            return true;
                        }
                        else
                        {
                            return history.VisitProcedure.Procedure?.FDB_MEDID != 0;
                        }

                    });

                }
            }

            if (response.IsSuccess)
            {
                // One save covers the whole batch, and it happens only after every entry
                // succeeded; on failure this method does not call SaveChanges.
                objectContext.SaveChanges(true, 30);
            }
            else
            {
                return CommandResult.Failure<UpdateImmunizationHistoryResponseDto>(errorDesc);
            }

            // The response DTO is returned as a CommandResult through conversion, carrying
            // IsSuccess true and the accumulated drug screening flag.
            return response;
        }

        public CommandResult<bool> DeleteImmunizationHistory(ObjectContext objContext, Guid patientId, Guid? visitId,
            CurrentUserDto user, ImmunizationHistoryDeleteDto deleteDto)
        {
            // The helper receives the audit service along with the user and visit, so any audit
            // work happens inside this call, before the save below.
            ImmunizationResultDetail result = _utils.DeleteImmunizationHistory(objContext, _auditService, patientId, visitId, user, deleteDto);
            if (!result.Success)
            {
                // A failure with a null or empty description is replaced by a generic message, so
                // callers always get some text.
                if (!string.IsNullOrEmpty(result.ErrorDescription))
                {
                    return CommandResult.Failure<bool>(result.ErrorDescription);
                }
                else
                {
                    return CommandResult.Failure<bool>("Failed to delete the immunization history!");
                }
            }

            // Saving happens only on success; the true result reaches the caller through
            // conversion to CommandResult<bool>.
            objContext.SaveChanges(true, 30);
            return true;
        }

        public CommandResult<ProcedureTypeofVaccineDto> GetProcedureTypeofVaccines(ObjectContext objContext, Guid procedureId)
        {
            return _utils.GetProcedureTypeofVaccines(objContext, procedureId);
        }

        public ImmunizationHistory GetImmunizationHistory(ObjectContext objContext, Guid immzHistId)
        {
            return _utils.GetImmunizationHistory(objContext, immzHistId);
        }

        public CommandResult<List<Guid>> GetVaccines(ObjectContext objContext, Guid typeofVaccineId)
        {
            // An empty vaccine type id is rejected here, before the helper runs any lookup.
            if (typeofVaccineId == Guid.Empty)
            {
                return CommandResult.Failure<List<Guid>>("Invalid parameter, 'TypeofVaccineId'. Must not be empty!");
            }

            return _utils.GetVaccines(objContext, typeofVaccineId);
        }

        public CommandResult<VaccineCardDto> GetIncompleteImmunizationHistory(ObjectContext objectContext, Guid patientId, Guid visitId, 
            int maxPediatricAge, Guid? pediatricVaccAdminId, Guid? adultVaccAdminId)
        {
            var result = _vaccineCard.CreateVaccineCard(objectContext, patientId, visitId, maxPediatricAge, pediatricVaccAdminId, 
                adultVaccAdminId, true);
            return result;
        }

        public bool CanRemoveImmunization(ObjectContext context, Guid immunizationHistoryId, Guid? currentVisitId, out string failureMsg)
        {
            // failureMsg is whatever the helper assigns; this method only forwards the helper's
            // result.
            return _utils.CanRemoveImmunization(context, immunizationHistoryId, currentVisitId, out failureMsg);
        }
    }
}
