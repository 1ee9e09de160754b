/*
 * Wraps a row linking a patient to a patient program. It keeps both keys and resolves the program
 * key to its list entry; the factory binds the type to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Links a patient to a patient program.
    /// </summary>
    public partial class RelPatientProgram : EntityObject
    {
        public RelPatientProgram(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelPatientProgramUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientProgramUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Looks up the program by the PatientProgramUid column; the patient key has no matching
        /// related property here.
        /// </summary>
        public ListPatientProgram PatientProgram => GetRelated<ListPatientProgram>("PatientProgramUid");
    }

    public class RelPatientProgramFactory : ObjectFactory<RelPatientProgram>
    {
        public RelPatientProgramFactory(ObjectContext context) : base(context) { }
    }
}
