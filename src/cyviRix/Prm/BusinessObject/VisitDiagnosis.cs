/*
 * Maps a diagnosis row of a visit onto a typed entity and provides its factory. The row holds the
 * diagnosis name and code, an HTML plan and HCC risk values, and links to its visit by VisitUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A diagnosis made in a visit, with its plan text and HCC risk data.
    /// </summary>
    public partial class VisitDiagnosis : EntityObject
    {
        public VisitDiagnosis(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitDiagnosisUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Code10 { get => Get<string>(); set => Set(value); }
        public string DxPlanHTML { get => Get<string>(); set => Set(value); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        public decimal HccCommunityFactors { get => Get<decimal>(); set => Set(value); }
        /// <summary>
        /// Each Null property shares its column with the non-nullable one above it. Read the
        /// nullable form to tell a missing HCC value from a stored zero.
        /// </summary>
        public decimal? HccCommunityFactorsNull { get => Get<decimal?>("HccCommunityFactors"); set => Set(value, "HccCommunityFactors"); }
        public int HccModelCat { get => Get<int>(); set => Set(value); }
        public int? HccModelCatNull { get => Get<int?>("HccModelCat"); set => Set(value, "HccModelCat"); }
    }

    public class VisitDiagnosisFactory : ObjectFactory<VisitDiagnosis>
    {
        public VisitDiagnosisFactory(ObjectContext context) : base(context) { }
    }
}
