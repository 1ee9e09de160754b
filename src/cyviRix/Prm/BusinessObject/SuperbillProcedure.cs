/*
 * Maps one superbill procedure line to typed properties over its data row and supplies a factory
 * for the type. It carries the line's own values: procedure, modifiers, units, allowed amount,
 * site, start date and last change. It is linked to its superbill by SuperbillUid, and through
 * twenty-four pointer fields to diagnoses by their DisplayOrder. Each property reads and writes
 * through the inherited Get and Set.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A procedure line of a superbill; DiagnosisPointer1..24 hold DisplayOrder values of its diagnoses (0 for none).
    /// </summary>
    public partial class SuperbillProcedure : EntityObject
    {
        public SuperbillProcedure(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillProcedureUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        /// <summary>The AR batch the line was posted in.</summary>
        public Guid ARBatchUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProcedureUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// This is int, while SuperbillDiagnosis.DisplayOrder and the pointers below are short;
        /// pointers match a diagnosis's order, never this field, so the two orders are separate
        /// sequences.
        /// </summary>
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public string Modifiers { get => Get<string>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// The decimal type keeps decimal fractions such as 0.10 exact, where double would round
        /// them, so sums of allowed amounts do not drift.
        /// </summary>
        public decimal TotalAllowed { get => Get<decimal>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public DateTime ServiceDateStart { get => Get<DateTime>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The pointers are twenty-four separate properties, not an array, so code reading them has
        /// to name each one. For example, pointers 2 and 1 with the rest 0 refer to the diagnoses
        /// whose DisplayOrder is 2 and 1, and to nothing else. Matching is by DisplayOrder, which
        /// SuperbillDiagnosis holds per superbill, so pointers resolve among the diagnoses sharing
        /// this line's SuperbillUid.
        /// </summary>
        public short DiagnosisPointer1 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer2 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer3 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer4 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer5 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer6 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer7 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer8 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer9 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer10 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer11 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer12 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer13 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer14 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer15 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer16 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer17 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer18 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer19 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer20 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer21 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer22 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer23 { get => Get<short>(); set => Set(value); }
        public short DiagnosisPointer24 { get => Get<short>(); set => Set(value); }
    }

    public class SuperbillProcedureFactory : ObjectFactory<SuperbillProcedure>
    {
        public SuperbillProcedureFactory(ObjectContext context) : base(context) { }
    }
}
