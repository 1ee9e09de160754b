using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A procedure done or ordered in a visit.
    /// </summary>
    public partial class VisitProcedure : EntityObject
    {
        public VisitProcedure(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitProcedureUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProcedureUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>The diagnosis the service is for.</summary>
        public Guid VisitDiagnosisUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>True for a service ordered in the visit, false for one performed in it.</summary>
        public bool IsOrdered { get => Get<bool>(); set => Set(value); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        /// <summary>The patient must sign an Advance Beneficiary Notice for the service.</summary>
        public bool ABNRequired { get => Get<bool>(); set => Set(value); }
        /// <summary>Why a reimbursement rule applies to the service; empty when none does.</summary>
        public string ReimbursementRuleReason { get => Get<string>(); set => Set(value); }

        public ListProcedure Procedure => GetRelated<ListProcedure>("ProcedureUid");
        public VisitDiagnosis VisitDiagnosis => GetRelated<VisitDiagnosis>("VisitDiagnosisUid");
    }

    public class VisitProcedureFactory : ObjectFactory<VisitProcedure>
    {
        public VisitProcedureFactory(ObjectContext context) : base(context) { }
    }
}
