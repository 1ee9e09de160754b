/*
 * Wraps one data row as a patient program keyed by PatientProgramUid, carrying a Name and an
 * ExternalID string held apart from the Guid key; the paired factory binds ObjectFactory to this
 * type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PatientProgramUid")]
    public partial class ListPatientProgram : EntityObject
    {
        public ListPatientProgram(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid PatientProgramUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
    }

    public class ListPatientProgramFactory : ObjectFactory<ListPatientProgram>
    {
        public ListPatientProgramFactory(ObjectContext context) : base(context) { }
    }
}
