/*
 * Builds DrugScreeningParameters for the drug screens from a patient's record. Every builder fills
 * the common fields through Create, then sets which screens to run and adds what they need:
 * current drugs from GetPatientDrugList, allergens from ToAllergyItem or GetAllergyList, and
 * ICD-10 codes from one VisitDiagnosis or from all of the visit's diagnoses. The overloads that
 * take cached inputs resolve the provider through ProviderOf and then forward to a matching
 * builder. Each call returns a new parameters object, and the factory keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyviRix.Framework.Exceptions;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// Builds the parameters of the drug screens from the patient's record: the medications on
    /// the patient's list that are current on the visit date, the drug allergies of the patient's
    /// history, and the visit's diagnoses.
    /// </summary>
    public class DrugScreeningParametersFactory : IDrugScreeningParametersFactory
    {
        /// <summary>
        /// Screens one recorded allergy, the given history detail, against every current drug on
        /// the patient's list. NewDrug stays null, so the service falls back to DrugList. The date
        /// is the visit's date, or today.
        /// </summary>
        public DrugScreeningParameters CreateForAllergyScreening(Guid? providerUid, Patient patient, Visit visit, PatientHistoryDetail patientHistoryDetail, ObjectContext objectContext)
        {
            DrugScreeningParameters parameters = Create(providerUid, patient, visit, DateOf(visit));
            parameters.ScreenAllergies = true;
            parameters.DrugList = GetPatientDrugList(objectContext, patient, parameters.VisitDate);
            // A detail whose question names no FDB allergen gives null, which leaves AllergyList
            // empty, so the screen finds nothing.
            DrugAllergyItem allergy = ToAllergyItem(objectContext, patientHistoryDetail);
            if (allergy != null)
            {
                parameters.AllergyList.Add(allergy);
            }
            return parameters;
        }

        /// <summary>
        /// cachedInputs must not be null, because both its ProviderUid and its ObjectContext are
        /// read.
        /// </summary>
        public DrugScreeningParameters CreateForAllergyScreening(Patient patient, Visit visit, PatientHistoryDetail patientHistoryDetail, IDrugScreeningParametersFactoryCachedInputs cachedInputs)
        {
            return CreateForAllergyScreening(ProviderOf(cachedInputs, visit), patient, visit, patientHistoryDetail, cachedInputs.ObjectContext);
        }

        /// <summary>
        /// Only a VisitDiagnosis is supported as the diagnosis; anything else (null included) is a
        /// DeveloperException.
        /// </summary>
        public DrugScreeningParameters CreateForMedicalConditionScreening(Guid? providerUid, Patient patient, Visit visit, object diagnosisItem, ObjectContext objectContext)
        {
            // The as cast turns both null and any other type into null, so both reach the
            // exception below.
            VisitDiagnosis visitDiagnosis = diagnosisItem as VisitDiagnosis;
            if (visitDiagnosis == null)
            {
                throw new DeveloperException("Medical condition screening supports a VisitDiagnosis only, not "
                    + (diagnosisItem == null ? "null" : diagnosisItem.GetType().Name) + ".");
            }

            DrugScreeningParameters parameters = Create(providerUid, patient, visit, DateOf(visit));
            parameters.ScreenMedicalConditions = true;
            parameters.DrugList = GetPatientDrugList(objectContext, patient, parameters.VisitDate);
            // A diagnosis without an ICD-10 code still yields parameters, but with no conditions,
            // so the service returns no condition alerts.
            if (!string.IsNullOrEmpty(visitDiagnosis.Code10))
            {
                parameters.MedicalConditions.Add(visitDiagnosis.Code10);
            }
            return parameters;
        }

        public DrugScreeningParameters CreateForMedicalConditionScreening(Patient patient, Visit visit, object diagnosisItem, IDrugScreeningParametersFactoryCachedInputs cachedInputs)
        {
            return CreateForMedicalConditionScreening(ProviderOf(cachedInputs, visit), patient, visit, diagnosisItem, cachedInputs.ObjectContext);
        }

        /// <summary>
        /// The new drug against the patient's drug allergies and the visit's diagnoses.
        /// </summary>
        public DrugScreeningParameters CreateForNewRx(Guid? providerUid, DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, Guid medicationSIGUid, ObjectContext objectContext)
        {
            // objectContext is not passed on, because the private builder reads allergies through
            // the patient's own context in GetAllergyList. The single SIG uid is wrapped in a
            // one-item list.
            return CreateForNewRx(providerUid, newDrug, drugList, patient, visit, visitDate, new List<Guid> { medicationSIGUid });
        }

        public DrugScreeningParameters CreateForNewRx(DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, Guid medicationSIGUid, IDrugScreeningParametersFactoryCachedInputs cachedInputs)
        {
            return CreateForNewRx(ProviderOf(cachedInputs, visit), newDrug, drugList, patient, visit, visitDate, new List<Guid> { medicationSIGUid });
        }

        /// <summary>
        /// medicationSigIds may be null; the builder replaces it with an empty list.
        /// </summary>
        public DrugScreeningParameters CreateForNewRx(DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, List<Guid> medicationSigIds, IDrugScreeningParametersFactoryCachedInputs cachedInputs)
        {
            return CreateForNewRx(ProviderOf(cachedInputs, visit), newDrug, drugList, patient, visit, visitDate, medicationSigIds);
        }

        public DrugScreeningParameters CreateForSingleMedicationAllergyScreening(Guid? providerUid, Patient patient, Visit visit, DrugItem newDrugItem, DateTime visitDate, ObjectContext objectContext)
        {
            // The caller supplies the date here. It fills VisitDate and also limits which allergy
            // histories count. The patient's drug list is not loaded, so only newDrugItem is
            // screened.
            DrugScreeningParameters parameters = Create(providerUid, patient, visit, visitDate);
            parameters.ScreenAllergies = true;
            parameters.NewDrug = newDrugItem;
            GetAllergyList(patient, parameters.AllergyList, visitDate);
            return parameters;
        }

        public DrugScreeningParameters CreateForSingleMedicationAllergyScreening(Patient patient, Visit visit, DrugItem newDrugItem, DateTime visitDate, IDrugScreeningParametersFactoryCachedInputs cachedInputs)
        {
            return CreateForSingleMedicationAllergyScreening(ProviderOf(cachedInputs, visit), patient, visit, newDrugItem, visitDate, cachedInputs.ObjectContext);
        }

        /// <summary>
        /// Adds the patient's drug allergies recorded on or before the date (allergy history
        /// entries whose questions name an FDB drug or ingredient), each allergen once.
        /// </summary>
        public static void GetAllergyList(Patient patient, List<DrugAllergyItem> allergyList, DateTime asOfDate)
        {
            // Queries through the patient's own context, not a passed one, so the patient must
            // belong to a context.
            ObjectContext objectContext = patient.Context;
            IEntityObjectList<PatientHistory> histories = new PatientHistoryFactory(objectContext).Find(
                "PatientUid = {0} AND HistoryGroupUid = {1}", patient.PersonUid, SystemGuid.HistoryGroupDrugAllergy);
            foreach (PatientHistory history in histories)
            {
                // A history without an ActiveDate always counts, and one dated after the as-of day
                // is skipped. Only the date parts are compared, so an entry activated at 15:00 on
                // the visit day is still included.
                if (history.ActiveDate.HasValue && history.ActiveDate.Value.Date > asOfDate.Date)
                {
                    continue;
                }

                foreach (PatientHistoryDetail detail in history.PatientHistoryDetailPatientHistory)
                {
                    DrugAllergyItem allergy = ToAllergyItem(objectContext, detail);
                    // Allergens are duplicates when they have the same FDBIDType (ignoring case)
                    // and the same HIC_SEQN. Entries already in the list passed in count too, so a
                    // second call on the same list adds nothing.
                    if (allergy != null && !allergyList.Any(a => string.Equals(a.FDBIDType, allergy.FDBIDType, StringComparison.OrdinalIgnoreCase)
                                                              && a.FDB_HIC_SEQN == allergy.FDB_HIC_SEQN))
                    {
                        allergyList.Add(allergy);
                    }
                }
            }
        }

        /// <summary>
        /// The medications of the patient's list that are current on the date: not deleted,
        /// discontinued, refilled, stopped or not yet started.
        /// </summary>
        private static List<DrugItem> GetPatientDrugList(ObjectContext objectContext, Patient patient, DateTime asOfDate)
        {
            var drugs = new List<DrugItem>();
            foreach (RelPatientMedication medication in new RelPatientMedicationFactory(objectContext).Find("PatientUid = {0}", patient.PersonUid))
            {
                // A medication without a SIG has no FDB ids to screen and is left out.
                MedicationSIG sig = medication.MedicationSIG;
                if (sig == null)
                {
                    continue;
                }

                MedicationStatus status = sig.GetMedicationStatus(asOfDate);
                // A history-prescribed drug counts only while its overall stop date is unset or
                // not before the as-of day. A drug stopped the day before is left out; one stopped
                // that same day is kept. Every other status not listed here leaves the drug out.
                bool current = status == MedicationStatus.NewOrReorderedThisVisit
                    || status == MedicationStatus.Active_NewerOnList
                    || status == MedicationStatus.Unknown
                    || (status == MedicationStatus.HistoryPrescribed && !(sig.OverallStopDate.HasValue && sig.OverallStopDate.Value.Date < asOfDate.Date));
                if (current)
                {
                    drugs.Add(new DrugItem
                    {
                        FDB_MEDID = sig.FDB_MEDID,
                        FDB_MNID = sig.FDB_MNID,
                        DrugName = string.IsNullOrEmpty(sig.DrugName) ? sig.Name : sig.DrugName,
                        MedicationSIGUid = sig.MedicationSIGUid,
                        RelPatientMedicationUid = medication.RelPatientMedicationUid
                    });
                }
            }
            return drugs;
        }

        private static DrugScreeningParameters CreateForNewRx(Guid? providerUid, DrugItem newDrug, List<DrugItem> drugList, Patient patient, Visit visit, DateTime visitDate, List<Guid> medicationSigIds)
        {
            DrugScreeningParameters parameters = Create(providerUid, patient, visit, visitDate);
            parameters.ScreenAllergies = true;
            parameters.ScreenMedicalConditions = true;
            parameters.NewDrug = newDrug;
            // Null lists become empty ones so the service can iterate them. When newDrug is not
            // null, the service screens only that drug, and drugList is carried along but not
            // screened.
            parameters.DrugList = drugList ?? new List<DrugItem>();
            parameters.MedicationSigIds = medicationSigIds ?? new List<Guid>();
            GetAllergyList(patient, parameters.AllergyList, visitDate);
            // Without a visit there are no diagnoses, so the condition screen finds nothing even
            // though it is switched on. Deleted diagnoses and diagnoses without an ICD-10 code are
            // skipped. A code that appears on two diagnoses is added twice.
            if (visit != null)
            {
                parameters.MedicalConditions.AddRange(visit.VisitDiagnosisVisit
                    .Where(dx => !dx.IsDelete && !string.IsNullOrEmpty(dx.Code10))
                    .Select(dx => dx.Code10));
            }
            return parameters;
        }

        private static DrugScreeningParameters Create(Guid? providerUid, Patient patient, Visit visit, DateTime visitDate)
        {
            // Every builder calls this before it reads the patient, so a null patient surfaces as
            // ArgumentNullException. The medical-condition builder checks its diagnosis first, so
            // a bad diagnosis is reported before a null patient.
            if (patient == null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            return new DrugScreeningParameters
            {
                ProviderUid = providerUid ?? (visit == null || visit.ProviderUid == Guid.Empty ? (Guid?)null : visit.ProviderUid),
                PatientUid = patient.PersonUid,
                VisitUid = visit == null ? Guid.Empty : visit.VisitUid,
                VisitDate = visitDate
            };
        }

        private static DateTime DateOf(Visit visit)
        {
            // Falls back to today at midnight when there is no visit or the visit has no date.
            // That date then also decides which medications count as current.
            return visit != null && visit.VisitDate.HasValue ? visit.VisitDate.Value : DateTime.Today;
        }

        private static Guid? ProviderOf(IDrugScreeningParametersFactoryCachedInputs cachedInputs, Visit visit)
        {
            // Applies the same fallback as Create, so Create receives a provider that is already
            // resolved.
            return cachedInputs.ProviderUid ?? (visit == null || visit.ProviderUid == Guid.Empty ? (Guid?)null : visit.ProviderUid);
        }

        /// <summary>
        /// The allergen that the detail's question names; null when the question names none.
        /// </summary>
        private static DrugAllergyItem ToAllergyItem(ObjectContext objectContext, PatientHistoryDetail detail)
        {
            // The allergen is stored on the ListQuestion that the detail answers, found by
            // QuestionUid. The detail is not a drug allergy when the question is missing, its
            // HIC_SEQN is zero or below, or it has no FDBIDType.
            ListQuestion question = detail == null ? null : objectContext.GetObject<ListQuestion>(detail.QuestionUid);
            if (question == null || question.FDB_HIC_SEQN <= 0 || string.IsNullOrEmpty(question.FDBIDType))
            {
                return null;
            }

            return new DrugAllergyItem
            {
                FDBIDType = question.FDBIDType,
                FDB_HIC_SEQN = question.FDB_HIC_SEQN,
                Name = question.Name,
                PatientHistoryDetailUid = detail.PatientHistoryDetailUid
            };
        }
    }
}
