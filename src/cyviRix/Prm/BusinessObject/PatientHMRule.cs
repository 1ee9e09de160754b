/*
 * Links a patient to a health maintenance rule and its due date, and resolves the rule row through
 * HMRule. PatientHMRuleFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A health maintenance rule that applies to a patient, with its next due date.
    /// </summary>
    public partial class PatientHMRule : EntityObject
    {
        public PatientHMRule(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientHMRuleUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid HMRuleUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Typed NeoDate rather than DateTime, the same type the history classes use for their
        /// active dates.
        /// </summary>
        public NeoDate DueDate { get => Get<NeoDate>(); set => Set(value); }

        public ListHMRule HMRule => GetRelated<ListHMRule>("HMRuleUid");
    }

    public class PatientHMRuleFactory : ObjectFactory<PatientHMRule>
    {
        public PatientHMRuleFactory(ObjectContext context) : base(context) { }
    }
}
