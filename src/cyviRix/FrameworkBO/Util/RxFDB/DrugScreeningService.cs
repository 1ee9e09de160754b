/*
 * Runs the screens that DrugScreeningParameters describes and looks up dose ranges.
 * PerformDrugScreening picks the drugs to check, passes each through ScreenAllergies and/or
 * ScreenMedicalConditions as the flags ask, and sorts the combined alerts. The condition screen
 * and the dose lookup compare ICD-10 codes only after NormalizeCode, treating the stored code as a
 * prefix of the patient's code. The service keeps no state; each call reads the FDB tables through
 * the context it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// Runs drug screens over the FDB tables of the database: allergies by drug name (MNID) or by
    /// ingredient (FDB_DrugIngredient), medical conditions by FDB_DrugDiseaseContraindication.
    /// </summary>
    public class DrugScreeningService : IDrugScreeningService
    {
        /// <summary>
        /// Screens the new drug, or every drug of the list when there is none. Alerts are ordered
        /// by severity, then drug name.
        /// </summary>
        public DrugScreeningResults PerformDrugScreening(ObjectContext objectContext, DrugScreeningParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // A NewDrug that is set wins even when DrugList is filled. Null lists and null entries
            // are skipped rather than thrown on.
            List<DrugItem> drugs = parameters.NewDrug != null
                ? new List<DrugItem> { parameters.NewDrug }
                : (parameters.DrugList ?? new List<DrugItem>());

            var alerts = new List<DrugScreeningResults.Alert>();
            foreach (DrugItem drug in drugs.Where(d => d != null))
            {
                if (parameters.ScreenAllergies)
                {
                    alerts.AddRange(ScreenAllergies(objectContext, drug, parameters.AllergyList ?? new List<DrugAllergyItem>()));
                }

                if (parameters.ScreenMedicalConditions)
                {
                    alerts.AddRange(ScreenMedicalConditions(objectContext, drug, parameters.MedicalConditions ?? new List<string>()));
                }
            }

            return new DrugScreeningResults
            {
                Alerts = alerts.OrderBy(a => a.Severity).ThenBy(a => a.DrugName, StringComparer.OrdinalIgnoreCase).ToList()
            };
        }

        /// <summary>
        /// The usual doses of the drug for the dose type (any when empty), the age and the
        /// condition: rows for the condition's code and rows for no condition.
        /// </summary>
        public DosingOrderInformation[] DosingOrderInformationList(IDBContext dbContext, DrugItem drugItem, string doseType, string icd_Code, int ageInDays)
        {
            // A null icd_Code becomes empty, so only rows without an ICD10 match. "E11.9" becomes
            // "E119", which matches rows stored as "E11" or "E11.9".
            string code = NormalizeCode(icd_Code);
            // The context is disposed when the block ends; ToArray runs the query before that
            // happens.
            using (ObjectContext objectContext = dbContext.GetObjectContext("DosingOrderInformationList"))
            {
                return new FDB_DoseRangeFactory(objectContext).Find("MEDID = {0}", drugItem.FDB_MEDID)
                    .Where(r => string.IsNullOrEmpty(doseType) || string.Equals(r.DoseType, doseType, StringComparison.OrdinalIgnoreCase))
                    .Where(r => r.MinAgeDays <= ageInDays && ageInDays <= r.MaxAgeDays)
                    .Where(r => string.IsNullOrEmpty(r.ICD10) || code.StartsWith(NormalizeCode(r.ICD10), StringComparison.Ordinal))
                    .Select(r => new DosingOrderInformation
                    {
                        DoseType = r.DoseType,
                        MinDose = r.MinDose,
                        MaxDose = r.MaxDose,
                        DoseUnit = r.DoseUnit,
                        Frequency = r.Frequency
                    })
                    .ToArray();
            }
        }

        private static IEnumerable<DrugScreeningResults.Alert> ScreenAllergies(ObjectContext objectContext, DrugItem drug, List<DrugAllergyItem> allergies)
        {
            // The drug's ingredients are read only when the first ingredient-type allergy comes
            // up, and at most once per drug; the rest of the allergies reuse them.
            List<FDB_DrugIngredient> ingredients = null;
            foreach (DrugAllergyItem allergy in allergies)
            {
                string reason = null;
                if (string.Equals(allergy.FDBIDType, DrugAllergyItem.DrugNameType, StringComparison.OrdinalIgnoreCase))
                {
                    // Name-type allergies compare the drug's MNID with the allergy's HIC_SEQN, and
                    // an MNID of zero never matches. An allergy of any other type gives no alert.
                    if (drug.FDB_MNID > 0 && drug.FDB_MNID == allergy.FDB_HIC_SEQN)
                    {
                        // The allergy's own name is preferred for the reason; the drug's name is
                        // used only when the allergy has none.
                        reason = allergy.Name ?? drug.DrugName;
                    }
                }
                else if (string.Equals(allergy.FDBIDType, DrugAllergyItem.IngredientType, StringComparison.OrdinalIgnoreCase))
                {
                    ingredients = ingredients ?? new FDB_DrugIngredientFactory(objectContext).Find("MEDID = {0}", drug.FDB_MEDID).ToList();
                    FDB_DrugIngredient ingredient = ingredients.FirstOrDefault(i => i.HIC_SEQN == allergy.FDB_HIC_SEQN);
                    if (ingredient != null)
                    {
                        reason = allergy.Name ?? ingredient.IngredientName;
                    }
                }

                if (reason != null)
                {
                    yield return new DrugScreeningResults.Alert
                    {
                        ScreeningType = DrugScreeningResults.AllergyScreening,
                        FDB_MEDID = drug.FDB_MEDID,
                        DrugName = drug.DrugName,
                        MedicationSIGUid = drug.MedicationSIGUid,
                        Severity = 1,
                        Reason = reason,
                        Description = "The patient is allergic to " + reason + "."
                    };
                }
            }
        }

        private static IEnumerable<DrugScreeningResults.Alert> ScreenMedicalConditions(ObjectContext objectContext, DrugItem drug, List<string> conditions)
        {
            // Empty codes are dropped. If none are left, or the drug has no MEDID, no table query
            // is made.
            List<string> codes = conditions.Where(c => !string.IsNullOrEmpty(c)).ToList();
            if (codes.Count == 0 || drug.FDB_MEDID <= 0)
            {
                yield break;
            }

            foreach (FDB_DrugDiseaseContraindication contraindication in new FDB_DrugDiseaseContraindicationFactory(objectContext).Find("MEDID = {0}", drug.FDB_MEDID))
            {
                string prefix = NormalizeCode(contraindication.ICD10);
                // The stored code is the prefix, so a stored "I10" matches a visit code "I10.9".
                // An empty stored code matches nothing. Only the first matching visit code is
                // reported, so each contraindication row gives at most one alert.
                string code = codes.FirstOrDefault(c => prefix.Length > 0 && NormalizeCode(c).StartsWith(prefix, StringComparison.Ordinal));
                if (code != null)
                {
                    yield return new DrugScreeningResults.Alert
                    {
                        ScreeningType = DrugScreeningResults.MedicalConditionScreening,
                        FDB_MEDID = drug.FDB_MEDID,
                        DrugName = drug.DrugName,
                        MedicationSIGUid = drug.MedicationSIGUid,
                        Severity = contraindication.Severity,
                        Reason = code,
                        Description = contraindication.Description
                    };
                }
            }
        }

        /// <summary>
        /// An ICD-10 code without dots and blanks, in upper case ("e11.9" gives "E119").
        /// </summary>
        private static string NormalizeCode(string code)
        {
            // Null becomes an empty string, which the callers treat as no code.
            return (code ?? string.Empty).Replace(".", string.Empty).Trim().ToUpperInvariant();
        }
    }
}
