/*
 * Maps a patient case row: its number, name, case type phase, optional start and end dates,
 * authorization code and notes. PatientCaseFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class PatientCase : EntityObject
    {
        public PatientCase(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientCaseUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid CaseTypePhaseUid { get => Get<Guid>(); set => Set(value); }
        public string Number { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// StartDate and EndDate are nullable, so a case can lack either date. Nothing here checks
        /// that the end falls after the start.
        /// </summary>
        public DateTime? StartDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? EndDate { get => Get<DateTime?>(); set => Set(value); }
        public string AuthorizationCode { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
    }

    public class PatientCaseFactory : ObjectFactory<PatientCase>
    {
        public PatientCaseFactory(ObjectContext context) : base(context) { }
    }
}
