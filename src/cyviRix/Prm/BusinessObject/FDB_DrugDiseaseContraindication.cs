using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// FDB: a medication (MEDID) that is contraindicated or needs care with a medical condition.
    /// ICD10 is a code or the start of the codes it covers (without the dot). Severity 1 is
    /// contraindicated, 2 severe warning, 3 warning.
    /// </summary>
    public partial class FDB_DrugDiseaseContraindication : EntityObject
    {
        public FDB_DrugDiseaseContraindication(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FDB_DrugDiseaseContraindicationUid { get => Get<Guid>(); set => Set(value); }
        public int MEDID { get => Get<int>(); set => Set(value); }
        public string ICD10 { get => Get<string>(); set => Set(value); }
        public int Severity { get => Get<int>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
    }

    public class FDB_DrugDiseaseContraindicationFactory : ObjectFactory<FDB_DrugDiseaseContraindication>
    {
        public FDB_DrugDiseaseContraindicationFactory(ObjectContext context) : base(context) { }
    }
}
