/*
 * Stores one case-type module's data for a patient case as a string, keyed by PatientCaseUid and
 * CaseTypeModuleUid, with who changed it last and when. PatientCaseModuleDataFactory creates these
 * objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The XML data of one module (form) of a patient case.
    /// </summary>
    public partial class PatientCaseModuleData : EntityObject
    {
        public PatientCaseModuleData(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientCaseModuleDataUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientCaseUid { get => Get<Guid>(); set => Set(value); }
        public Guid CaseTypeModuleUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Read and written as raw text. Unlike the XmlData wrappers, nothing here parses the text.
        /// </summary>
        public string ModuleData { get => Get<string>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
    }

    public class PatientCaseModuleDataFactory : ObjectFactory<PatientCaseModuleData>
    {
        public PatientCaseModuleDataFactory(ObjectContext context) : base(context) { }
    }
}
