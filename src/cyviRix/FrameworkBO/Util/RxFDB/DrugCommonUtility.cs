using System;
using System.Collections.Generic;
using System.Linq;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// Medication description and instruction text.
    /// </summary>
    public class DrugCommonUtility : IDrugCommonUtility
    {
        private const string DefaultDirections = "Use as directed";

        /// <summary>
        /// The drug name, with the first instruction line's frequency when asked for.
        /// </summary>
        public string GetDrugDescriptionFromPatientMed(RelPatientMedication relPatientMedication, bool includeFrequency)
        {
            MedicationSIG sig = relPatientMedication == null ? null : relPatientMedication.MedicationSIG;
            if (sig == null)
            {
                return string.Empty;
            }

            string description = DrugName(sig);
            SIGDetail detail = sig.FirstSIGDetail;
            if (includeFrequency && detail != null && !string.IsNullOrEmpty(detail.Frequency))
            {
                description += ", " + detail.Frequency;
            }
            return description;
        }

        public string GetMedicationInstruction(MedicationSIG medicationSIG, int maxLength)
        {
            return GetMedicationInstruction(medicationSIG, maxLength, false);
        }

        public string GetMedicationInstruction(MedicationSIG medicationSIG, int maxLength, bool reducedDetail)
        {
            return GetMedicationInstruction(medicationSIG, null, false, maxLength, reducedDetail);
        }

        /// <summary>
        /// The SIG's full text; with reducedDetail (or no full text) the drug name and the quantity
        /// and frequency of each instruction line, with its days unless reduced. defaultSig says
        /// "Use as directed" when there are no instruction lines. Notes follow after "; ". A
        /// maxLength above 0 cuts the text to that length. No SIG gives the notes alone.
        /// </summary>
        public string GetMedicationInstruction(MedicationSIG medicationSIG, string notes, bool defaultSig, int maxLength, bool reducedDetail)
        {
            string instruction;
            if (medicationSIG == null)
            {
                instruction = notes ?? string.Empty;
            }
            else
            {
                if (!reducedDetail && !string.IsNullOrEmpty(medicationSIG.FullTextSIG))
                {
                    instruction = medicationSIG.FullTextSIG;
                }
                else
                {
                    string directions = string.Join("; ", medicationSIG.SIGDetailMedicationSIG
                        .Select(detail => DetailText(detail, !reducedDetail))
                        .Where(text => text.Length > 0));
                    if (directions.Length == 0 && defaultSig)
                    {
                        directions = DefaultDirections;
                    }
                    string name = DrugName(medicationSIG);
                    instruction = directions.Length == 0 ? name : (name.Length == 0 ? directions : name + ", " + directions);
                }

                if (!string.IsNullOrEmpty(notes))
                {
                    instruction += "; " + notes;
                }
            }

            return maxLength > 0 && instruction.Length > maxLength ? instruction.Substring(0, maxLength) : instruction;
        }

        public string GetPrescriptionSigText(RelVisitMedication source, bool reducedDetail = false)
        {
            return GetMedicationInstruction(source.MedicationSIG, source.Notes, false, 0, reducedDetail);
        }

        /// <summary>
        /// The sum of the lines' quantities; false (and 0) when there are no lines or a quantity is
        /// not a whole number.
        /// </summary>
        public bool GetTotalQuantity(IEntityObjectList<SIGDetail> list, out int quantity)
        {
            quantity = 0;
            if (list == null || list.Count == 0)
            {
                return false;
            }

            int total = 0;
            foreach (SIGDetail detail in list)
            {
                int lineQuantity;
                if (!int.TryParse((detail.Quantity ?? string.Empty).Trim(), out lineQuantity))
                {
                    return false;
                }
                total += lineQuantity;
            }

            quantity = total;
            return true;
        }

        private static string DrugName(MedicationSIG sig)
        {
            return (string.IsNullOrEmpty(sig.DrugName) ? sig.Name : sig.DrugName) ?? string.Empty;
        }

        private static string DetailText(SIGDetail detail, bool withDuration)
        {
            var parts = new List<string> { detail.Quantity, detail.Frequency };
            if (withDuration && detail.DurationNull.HasValue && detail.Duration > 0)
            {
                parts.Add("for " + detail.Duration + " days");
            }
            return SIGDetail.CompactWhitespaces(string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)))) ?? string.Empty;
        }
    }
}
