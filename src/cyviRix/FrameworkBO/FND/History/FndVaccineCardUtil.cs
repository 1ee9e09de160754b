using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.FND.History;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.FND.History
{
    /// <summary>
    /// Builds a patient's vaccine card: the immunization history entries as of the visit, grouped
    /// by type of vaccine.
    /// </summary>
    public class FndVaccineCardUtil
    {
        private readonly IAutoTypeMapper<ImmunizationHistory, ImmunizationHistoryDto> _immzHistoryToDtoMapper;

        public FndVaccineCardUtil(IAutoTypeMapper<ImmunizationHistory, ImmunizationHistoryDto> immzHistoryToDtoMapper)
        {
            _immzHistoryToDtoMapper = immzHistoryToDtoMapper;
        }

        /// <summary>
        /// The card as of the visit's date (today when the visit is not found). Removed entries
        /// and entries given after that date are left out; incompleteOnly keeps only the entries
        /// that were not given as planned (no administered date, refused, or with a completion
        /// status). The patient is pediatric up to maxPediatricAge years, and the card carries the
        /// vaccine administration id of that age group. Types are ordered by name, doses by date.
        /// </summary>
        public CommandResult<VaccineCardDto> CreateVaccineCard(ObjectContext objectContext, Guid patientId, Guid visitId, int maxPediatricAge,
            Guid? pediatricVaccAdminId, Guid? adultVaccAdminId, bool incompleteOnly)
        {
            Patient patient = objectContext.GetObject<Patient>(patientId);
            if (patient == null)
            {
                return CommandResult.Failure<VaccineCardDto>("patientId is invalid");
            }

            Visit visit = objectContext.GetObject<Visit>(visitId);
            DateTime asOfDate = visit != null && visit.VisitDate.HasValue ? visit.VisitDate.Value.Date : DateTime.Today;

            NeoDate birthdate = patient.Person == null ? NeoDate.Null : patient.Person.Birthdate;
            bool isPediatric = birthdate.HasValue && AgeInYears(birthdate.Value, asOfDate) <= maxPediatricAge;

            var card = new VaccineCardDto
            {
                PatientId = patientId,
                AsOfDate = asOfDate,
                IsPediatric = isPediatric,
                VaccineAdministrationId = isPediatric ? pediatricVaccAdminId : adultVaccAdminId
            };

            IEnumerable<ImmunizationHistory> histories = new ImmunizationHistoryFactory(objectContext)
                .Find("PatientUid = {0}", patientId)
                .Where(h => !h.IsDelete)
                .Where(h => !h.AdministeredDateTime.HasValue || h.AdministeredDateTime.Value.Date <= asOfDate);
            if (incompleteOnly)
            {
                histories = histories.Where(IsIncomplete);
            }

            foreach (var group in histories
                .GroupBy(h => h.TypeofVaccineUid != Guid.Empty ? h.TypeofVaccineUid.ToString() : (h.TypeofVaccineName ?? h.VaccineName ?? string.Empty))
                .OrderBy(g => g.First().TypeofVaccineName ?? g.First().VaccineName, StringComparer.OrdinalIgnoreCase))
            {
                ImmunizationHistory first = group.First();
                var item = new VaccineCardItemDto
                {
                    TypeofVaccineId = first.TypeofVaccineUid == Guid.Empty ? (Guid?)null : first.TypeofVaccineUid,
                    TypeofVaccineName = first.TypeofVaccineName ?? first.VaccineName
                };
                foreach (ImmunizationHistory history in group.OrderBy(h => h.AdministeredDateTime.HasValue ? h.AdministeredDateTime.Value : DateTime.MaxValue))
                {
                    item.Doses.Add(_immzHistoryToDtoMapper.Map(history));
                }
                card.Vaccines.Add(item);
            }

            return card;
        }

        private static bool IsIncomplete(ImmunizationHistory history)
        {
            return !history.AdministeredDateTime.HasValue
                || history.PatientRefused
                || history.ImmzRefusalUid != Guid.Empty
                || history.ImmzCompletionUid != Guid.Empty;
        }

        private static int AgeInYears(DateTime birthdate, DateTime asOfDate)
        {
            int age = asOfDate.Year - birthdate.Year;
            if (asOfDate < birthdate.Date.AddYears(age))
            {
                age--;
            }
            return age;
        }
    }
}
