/*
 * Checks and applies immunization history changes in a given ObjectContext, returning an
 * ImmunizationResultDetail that holds either a failure message or the entry. Create and update
 * share two helpers: FindVaccine, which resolves the vaccine or reports an error, and Apply, which
 * copies the DTO onto the entity and prefers the vaccine's name. Delete calls
 * CanRemoveImmunization before flagging the entry and writing an audit through the given service.
 * The two lookups query the vaccine list by procedure or by type of vaccine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.FND.History;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.FND.History
{
    /// <summary>
    /// Creates, changes and removes a patient's immunization history entries in the caller's
    /// context; the caller saves.
    /// </summary>
    public class FndImmunizationHistoryUtil
    {
        /// <summary>
        /// A new entry of the patient, in the visit when one is given. The visit must be the
        /// patient's and not restricted. A vaccine id must name a known vaccine; without one a
        /// vaccine name is required. When the vaccine was given in the visit (an administered date,
        /// not refused) and the entry names a procedure (its own or its vaccine's), the procedure is
        /// added to the visit and linked to the entry.
        /// </summary>
        public ImmunizationResultDetail CreateHistory(ObjectContext oc, Guid patientId, ImmunizationHistoryDto dto, Guid? visitId,
            CurrentUserDto user, List<Guid> restrictedVisits, IVisitProcedureService visitProcedureService)
        {
            // Checked first because FindVaccine and Apply read the DTO without a null check.
            if (dto == null)
            {
                return ImmunizationResultDetail.Failed("Invalid parameter, 'immunizationHistory'. Cannot be null!");
            }

            if (oc.GetObject<Patient>(patientId) == null)
            {
                return ImmunizationResultDetail.Failed("The patient was not found.");
            }

            Visit visit = null;
            // A missing or empty visit id records the entry outside any visit, and its VisitUid is
            // then Guid.Empty.
            if (visitId.HasValue && visitId.Value != Guid.Empty)
            {
                // The restricted list is checked before the visit is loaded, so a restricted id
                // fails even when no such visit exists.
                if (restrictedVisits != null && restrictedVisits.Contains(visitId.Value))
                {
                    return ImmunizationResultDetail.Failed("The visit is restricted.");
                }

                visit = oc.GetObject<Visit>(visitId.Value);
                // A visit of another patient fails with the same message as a missing one.
                if (visit == null || visit.PatientUid != patientId)
                {
                    return ImmunizationResultDetail.Failed("The visit was not found for the patient.");
                }
            }

            string error;
            ListVaccine vaccine = FindVaccine(oc, dto, out error);
            // Failure is signalled by the error, not by a null vaccine, because an entry that
            // names its vaccine only as free text also gives null.
            if (error != null)
            {
                return ImmunizationResultDetail.Failed(error);
            }

            // The DTO's procedure id wins over the vaccine's. For example, a null ProcedureId with
            // a vaccine of procedure P gives P. With no vaccine it gives Guid.Empty, which skips
            // both this check and the visit procedure.
            Guid procedureUid = dto.ProcedureId ?? (vaccine == null ? Guid.Empty : vaccine.ProcedureUid);
            if (procedureUid != Guid.Empty && oc.GetObject<ListProcedure>(procedureUid) == null)
            {
                return ImmunizationResultDetail.Failed("The procedure was not found.");
            }

            // The entity is created only after every check has passed, so a failed call adds
            // nothing to the context.
            ImmunizationHistory history = oc.CreateObject<ImmunizationHistory>();
            history.PatientUid = patientId;
            history.VisitUid = visit == null ? Guid.Empty : visit.VisitUid;
            // Only creation sets OriginCreateTime (local time) and IsDelete; Apply, which update
            // shares, does not touch them.
            history.OriginCreateTime = DateTime.Now;
            history.IsDelete = false;
            Apply(history, dto, vaccine);

            // The procedure is added only when a visit is given, a procedure is known, an
            // administered date is set and the patient did not refuse. These conditions are read
            // from the DTO.
            if (visit != null && procedureUid != Guid.Empty && dto.AdministeredDate.HasValue && !dto.PatientRefused)
            {
                VisitProcedure visitProcedure = visitProcedureService.AddVisitProcedure(oc, visit, procedureUid, user);
                history.VisitProcedureUid = visitProcedure.VisitProcedureUid;
            }

            return ImmunizationResultDetail.Succeeded(history);
        }

        /// <summary>
        /// Changes an entry of the patient that has not been removed.
        /// </summary>
        public ImmunizationResultDetail UpdateHistory(ObjectContext oc, Guid patientId, Guid? visitId, ImmunizationHistoryDto dto)
        {
            // A null DTO or a missing id gives a null entry, which falls into the not-found
            // failure below.
            ImmunizationHistory history = dto == null || !dto.ImmunizationHistoryId.HasValue
                ? null
                : oc.GetObject<ImmunizationHistory>(dto.ImmunizationHistoryId.Value);
            if (history == null || history.PatientUid != patientId)
            {
                return ImmunizationResultDetail.Failed("The immunization history was not found for the patient.");
            }

            // Removed entries stay in the store flagged IsDelete, so they have to be excluded here
            // explicitly.
            if (history.IsDelete)
            {
                return ImmunizationResultDetail.Failed("A removed immunization history cannot be changed.");
            }

            // Update does not change the visit or the visit procedure. Apply overwrites the
            // vaccine fields, so a null DTO field clears the stored value or falls back to the
            // vaccine's value.
            string error;
            ListVaccine vaccine = FindVaccine(oc, dto, out error);
            if (error != null)
            {
                return ImmunizationResultDetail.Failed(error);
            }

            Apply(history, dto, vaccine);
            return ImmunizationResultDetail.Succeeded(history);
        }

        /// <summary>
        /// Marks an entry of the patient removed (kept, with its inactive date) and audits it with
        /// the reason given.
        /// </summary>
        public ImmunizationResultDetail DeleteImmunizationHistory(ObjectContext oc, IAuditService auditService, Guid patientId, Guid? visitId,
            CurrentUserDto user, ImmunizationHistoryDeleteDto deleteDto)
        {
            if (deleteDto == null || deleteDto.ImmunizationHistoryId == Guid.Empty)
            {
                return ImmunizationResultDetail.Failed("Invalid parameter, 'ImmunizationHistoryId'. Must not be empty!");
            }

            ImmunizationHistory history = oc.GetObject<ImmunizationHistory>(deleteDto.ImmunizationHistoryId);
            if (history == null || history.PatientUid != patientId)
            {
                return ImmunizationResultDetail.Failed("The immunization history was not found for the patient.");
            }

            string failureMsg;
            // CanRemoveImmunization loads the entry again and adds the already-removed rule and
            // the completed-visit rule; visitId is the visit the caller is working in.
            if (!CanRemoveImmunization(oc, history.ImmunizationHistoryUid, visitId, out failureMsg))
            {
                return ImmunizationResultDetail.Failed(failureMsg);
            }

            // The entry is kept and flagged, with its inactive date set to local now. The vaccine
            // card then leaves it out, and update refuses it.
            history.IsDelete = true;
            history.InactiveDate = DateTime.Now;

            // The audit text names the vaccine and appends the reason only when one is given, as
            // in "Immunization history removed: X (reason: Y)".
            string description = "Immunization history removed: " + history.VaccineName;
            if (!string.IsNullOrEmpty(deleteDto.Reason))
            {
                description += " (reason: " + deleteDto.Reason + ")";
            }
            // Without a user, the audit is written with Guid.Empty as the user uid.
            auditService.WriteAudit(description, "ImmunizationHistory", history.ImmunizationHistoryUid,
                user == null ? Guid.Empty : user.UserUid, patientId);

            return ImmunizationResultDetail.Succeeded(history);
        }

        /// <summary>
        /// The types of vaccine that the procedure is given for.
        /// </summary>
        public CommandResult<ProcedureTypeofVaccineDto> GetProcedureTypeofVaccines(ObjectContext oc, Guid procedureId)
        {
            if (oc.GetObject<ListProcedure>(procedureId) == null)
            {
                return CommandResult.Failure<ProcedureTypeofVaccineDto>("The procedure was not found.");
            }

            var result = new ProcedureTypeofVaccineDto { ProcedureId = procedureId };
            // Inactive vaccines, vaccines without a type and repeated types are skipped, so each
            // type id appears once, in the order the vaccines are found.
            foreach (ListVaccine vaccine in new ListVaccineFactory(oc).Find("ProcedureUid = {0}", procedureId))
            {
                if (!vaccine.Inactive && vaccine.TypeofVaccineUid != Guid.Empty && !result.TypeofVaccineIds.Contains(vaccine.TypeofVaccineUid))
                {
                    result.TypeofVaccineIds.Add(vaccine.TypeofVaccineUid);
                }
            }

            // The DTO is returned as is and becomes a successful CommandResult by implicit
            // conversion.
            return result;
        }

        public ImmunizationHistory GetImmunizationHistory(ObjectContext oc, Guid immzHistId)
        {
            return oc.GetObject<ImmunizationHistory>(immzHistId);
        }

        /// <summary>
        /// The active vaccines of the type.
        /// </summary>
        public CommandResult<List<Guid>> GetVaccines(ObjectContext oc, Guid typeofVaccineId)
        {
            // Unlike GetProcedureTypeofVaccines, this does not look up the type first, so no
            // failure is reported for an unknown type.
            return new ListVaccineFactory(oc).Find("TypeofVaccineUid = {0}", typeofVaccineId)
                .Where(v => !v.Inactive)
                .Select(v => v.VaccineUid)
                .ToList();
        }

        /// <summary>
        /// An entry can be removed unless it is gone or removed already, or it was recorded in
        /// another visit whose note is completed.
        /// </summary>
        public bool CanRemoveImmunization(ObjectContext oc, Guid immunizationHistoryId, Guid? currentVisitId, out string failureMsg)
        {
            failureMsg = null;
            ImmunizationHistory history = oc.GetObject<ImmunizationHistory>(immunizationHistoryId);
            if (history == null)
            {
                failureMsg = "The immunization history was not found.";
                return false;
            }

            if (history.IsDelete)
            {
                failureMsg = "The immunization history has already been removed.";
                return false;
            }

            // An entry of no visit, or of the current visit, can always be removed. Comparing the
            // Guid with a null currentVisitId gives true, so when no current visit is given, every
            // entry tied to a visit gets the completed check.
            if (history.VisitUid != Guid.Empty && history.VisitUid != currentVisitId)
            {
                Visit visit = oc.GetObject<Visit>(history.VisitUid);
                // A visit that cannot be found does not block removal.
                if (visit != null && visit.IsCompleted)
                {
                    failureMsg = "The immunization was recorded in a completed visit note and cannot be removed.";
                    return false;
                }
            }

            return true;
        }

        private static ListVaccine FindVaccine(ObjectContext oc, ImmunizationHistoryDto dto, out string error)
        {
            error = null;
            ListVaccine vaccine = null;
            // A non-empty vaccine id must resolve to a vaccine. An empty or missing id falls back
            // to the free-text name, which must then be present.
            if (dto.VaccineId.HasValue && dto.VaccineId.Value != Guid.Empty)
            {
                vaccine = oc.GetObject<ListVaccine>(dto.VaccineId.Value);
                if (vaccine == null)
                {
                    error = "The vaccine was not found.";
                }
            }
            else if (string.IsNullOrEmpty(dto.VaccineName))
            {
                error = "A vaccine is required.";
            }

            return vaccine;
        }

        private static void Apply(ImmunizationHistory history, ImmunizationHistoryDto dto, ListVaccine vaccine)
        {
            history.VaccineUid = vaccine == null ? Guid.Empty : vaccine.VaccineUid;
            // A found vaccine's name overrides the DTO's name, while the DTO's type id and type
            // name override the vaccine's.
            history.VaccineName = vaccine == null ? dto.VaccineName : vaccine.Name;
            history.TypeofVaccineUid = dto.TypeofVaccineId ?? (vaccine == null ? Guid.Empty : vaccine.TypeofVaccineUid);
            history.TypeofVaccineName = dto.TypeofVaccineName ?? (vaccine == null ? null : vaccine.TypeofVaccineName);
            // With no administered date, NeoDate.Null is stored, which the vaccine card treats as
            // not given and as incomplete.
            history.AdministeredDateTime = dto.AdministeredDate.HasValue ? (NeoDate)dto.AdministeredDate.Value : NeoDate.Null;
            history.VaccineDose = dto.VaccineDose;
            history.VaccineUnits = dto.VaccineUnits;
            history.VaccineLotNo = dto.VaccineLotNo;
            history.ExpirationDate = dto.ExpirationDate;
            history.PatientRefused = dto.PatientRefused;
            history.ImmzRefusalUid = dto.ImmzRefusalId ?? Guid.Empty;
            history.ImmzCompletionUid = dto.ImmzCompletionId ?? Guid.Empty;
            history.Notes = dto.Notes;
        }
    }
}
