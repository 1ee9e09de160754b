/*
 * Splits a patient-to-person web link into two classes. An abstract base holds its columns,
 * key-name constants and inactive flag. A concrete class, which the factory works with, only
 * forwards its row and context to that base.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class RelPatientPersonWebBase : EntityObject
    {
        protected RelPatientPersonWebBase(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// These constants let callers name the patient and person key columns without repeating
        /// string literals.
        /// </summary>
        public static class Column
        {
            public const string PatientUid = "PatientUid";
            public const string PersonUid = "PersonUid";
        }

        /// <summary>
        /// Inactive is read and written as this enum, whose members stand for the stored values 0
        /// and 1.
        /// </summary>
        public enum Inactives
        {
            False = 0,
            True = 1
        }

        public Guid RelPatientPersonWebUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Inactives Inactive { get => Get<Inactives>(); set => Set(value); }
    }

    /// <summary>
    /// Links a patient to the web account of a person (the patient or a proxy).
    /// </summary>
    public partial class RelPatientPersonWeb : RelPatientPersonWebBase
    {
        public RelPatientPersonWeb(DataRow row, ObjectContext context) : base(row, context) { }
    }

    public class RelPatientPersonWebFactory : ObjectFactory<RelPatientPersonWeb>
    {
        public RelPatientPersonWebFactory(ObjectContext context) : base(context) { }
    }
}
