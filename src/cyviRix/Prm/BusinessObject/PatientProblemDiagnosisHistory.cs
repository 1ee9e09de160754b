/*
 * Maps a problem or diagnosis row with its code, status, dates, flags and HCC values, and resolves
 * its status row. It wraps the onset and resolved time-frame columns in TimeFrameData objects
 * built on first use. HccModelCat and HccCommunityFactors are each exposed twice over the same
 * column, once non-nullable and once nullable. PatientProblemDiagnosisHistoryFactory creates these
 * objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A problem or diagnosis in a patient's history. Rows of one problem share GroupingUid.
    /// </summary>
    public partial class PatientProblemDiagnosisHistory : EntityObject
    {
        /// <summary>
        /// Cache fields for the two wrappers. Each stays null until its property is first read.
        /// </summary>
        private TimeFrameData onsetTimeFrame;
        private TimeFrameData resolvedTimeFrame;

        public PatientProblemDiagnosisHistory(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientProblemDiagnosisHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid GroupingUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Code10 { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        public bool IsPatientProblem { get => Get<bool>(); set => Set(value); }
        public bool IsPatientInput { get => Get<bool>(); set => Set(value); }
        public NeoDate ActiveDate { get => Get<NeoDate>(); set => Set(value); }
        public NeoDate InactiveDate { get => Get<NeoDate>(); set => Set(value); }
        public DateTime? LastDiagnosisDate { get => Get<DateTime?>(); set => Set(value); }
        public Guid ProblemStatusUid { get => Get<Guid>(); set => Set(value); }
        public int HccModelCat { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Passes the column name explicitly because the property name differs from HccModelCat. Of
        /// the pair, only this int? form can carry null; the decimal? pair below works the same
        /// way.
        /// </summary>
        public int? HccModelCatNull { get => Get<int?>("HccModelCat"); set => Set(value, "HccModelCat"); }
        public decimal HccCommunityFactors { get => Get<decimal>(); set => Set(value); }
        public decimal? HccCommunityFactorsNull { get => Get<decimal?>("HccCommunityFactors"); set => Set(value, "HccCommunityFactors"); }

        public ListProblemStatus ProblemStatus => GetRelated<ListProblemStatus>("ProblemStatusUid");

        /// <summary>
        /// The ?? assignment builds the wrapper once and returns that same instance afterwards.
        /// Edits made through it therefore stay on one object, bound to this row and the named
        /// column.
        /// </summary>
        public TimeFrameData OnsetTimeFrame => onsetTimeFrame ?? (onsetTimeFrame = new TimeFrameData(this, "OnsetTimeFrame"));
        public TimeFrameData ResolvedTimeFrame => resolvedTimeFrame ?? (resolvedTimeFrame = new TimeFrameData(this, "ResolvedTimeFrame"));
    }

    public class PatientProblemDiagnosisHistoryFactory : ObjectFactory<PatientProblemDiagnosisHistory>
    {
        public PatientProblemDiagnosisHistoryFactory(ObjectContext context) : base(context) { }
    }
}
