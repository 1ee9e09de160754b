/*
 * Maps one superbill diagnosis row to typed properties and supplies a factory for the type. The
 * row is tied to its superbill by SuperbillUid, and each property reads and writes through the
 * inherited Get and Set.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A diagnosis of a superbill; procedures point at it by DisplayOrder.
    /// </summary>
    public partial class SuperbillDiagnosis : EntityObject
    {
        public SuperbillDiagnosis(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillDiagnosisUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// This is short, the same type as the DiagnosisPointer fields of SuperbillProcedure, so a
        /// pointer compares with it directly; since a pointer of 0 means none, a diagnosis whose
        /// order is 0 cannot be pointed at.
        /// </summary>
        public short DisplayOrder { get => Get<short>(); set => Set(value); }
        public string Code10 { get => Get<string>(); set => Set(value); }
    }

    public class SuperbillDiagnosisFactory : ObjectFactory<SuperbillDiagnosis>
    {
        public SuperbillDiagnosisFactory(ObjectContext context) : base(context) { }
    }
}
