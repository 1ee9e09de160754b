using System;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// A drug allergy of the patient. FDBIDType says what FDB_HIC_SEQN holds: "DrugName" a drug
    /// name id (MNID), "Ingredient" an ingredient id (HIC_SEQN).
    /// </summary>
    public class DrugAllergyItem
    {
        public const string DrugNameType = "DrugName";
        public const string IngredientType = "Ingredient";

        public string FDBIDType { get; set; }
        public int FDB_HIC_SEQN { get; set; }
        public string Name { get; set; }
        public Guid PatientHistoryDetailUid { get; set; }
    }
}
