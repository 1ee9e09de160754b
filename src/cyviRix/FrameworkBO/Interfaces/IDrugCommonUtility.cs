/*
 * Builds medication text. It produces a drug description from a patient medication, with or
 * without frequency, and instruction or sig text from a MedicationSIG or a visit medication, with
 * length limits and a reduced-detail option.
 */
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDrugCommonUtility
    {
        string GetDrugDescriptionFromPatientMed(RelPatientMedication relPatientMedication, bool includeFrequency);
        string GetMedicationInstruction(MedicationSIG medicationSIG, int maxLength);
        string GetMedicationInstruction(MedicationSIG medicationSIG, int maxLength, bool reducedDetail);
        string GetMedicationInstruction(MedicationSIG medicationSIG, string notes, bool defaultSig, int maxLength, bool reducedDetail);
        string GetPrescriptionSigText(RelVisitMedication source, bool reducedDetail = false);
        /// <summary>
        /// Returns a bool and delivers the quantity through the out parameter, so check the bool
        /// before using the quantity.
        /// </summary>
        bool GetTotalQuantity(IEntityObjectList<SIGDetail> list, out int quantity);

    }
}
