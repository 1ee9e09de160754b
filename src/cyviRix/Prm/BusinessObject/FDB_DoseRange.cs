using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// FDB: the usual dose of a medication (MEDID) for a dose type and an age range in days,
    /// optionally for a condition (ICD10 code or its start, without the dot).
    /// </summary>
    public partial class FDB_DoseRange : EntityObject
    {
        public FDB_DoseRange(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FDB_DoseRangeUid { get => Get<Guid>(); set => Set(value); }
        public int MEDID { get => Get<int>(); set => Set(value); }
        public string DoseType { get => Get<string>(); set => Set(value); }
        public string ICD10 { get => Get<string>(); set => Set(value); }
        public int MinAgeDays { get => Get<int>(); set => Set(value); }
        public int MaxAgeDays { get => Get<int>(); set => Set(value); }
        public decimal MinDose { get => Get<decimal>(); set => Set(value); }
        public decimal MaxDose { get => Get<decimal>(); set => Set(value); }
        public string DoseUnit { get => Get<string>(); set => Set(value); }
        public string Frequency { get => Get<string>(); set => Set(value); }
    }

    public class FDB_DoseRangeFactory : ObjectFactory<FDB_DoseRange>
    {
        public FDB_DoseRangeFactory(ObjectContext context) : base(context) { }
    }
}
