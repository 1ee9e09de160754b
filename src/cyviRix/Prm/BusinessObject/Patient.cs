/*
 * Maps a patient row, keyed by the person's PersonUid, to typed properties. PatientBase reads and
 * writes each column through Get and Set, and Patient adds the related person, provider, service
 * site, notes and programs, plus a caption for reports. PatientFactory builds Patient objects
 * within a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PersonUid")]
    public abstract partial class PatientBase : EntityObject
    {
        protected PatientBase(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Column names as constants, for code that must name the ProviderUid column as text.
        /// </summary>
        public static class Column
        {
            public const string ProviderUid = "ProviderUid";
        }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ReferredByProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public string MedicalRecordNumber { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public string UserDefinedXml { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        /// <summary>The date the patient said they take no medications; null when they did not.</summary>
        public DateTime? NoMedicationsDate { get => Get<DateTime?>(); set => Set(value); }
    }

    /// <summary>
    /// A person who is a patient; keyed by the person.
    /// </summary>
    [Entity(PrimaryKey = "PersonUid")]
    public partial class Patient : PatientBase
    {
        public Patient(DataRow row, ObjectContext context) : base(row, context) { }

        public Person Person => GetRelated<Person>("PersonUid");
        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public ListServiceSite ServiceSite => GetRelated<ListServiceSite>("ServiceSiteUid");
        public IEntityObjectList<PatientNote> PatientNotePatient => GetRelatedList<PatientNote>("PatientUid");
        public IEntityObjectList<RelPatientProgram> RelPatientProgramPatient => GetRelatedList<RelPatientProgram>("PatientUid");

        /// <summary>
        /// The patient's name as printed on reports, with the record number when there is one:
        /// "Last, First (MRN 123)".
        /// </summary>
        public string ReportCaption
        {
            get
            {
                // Falls back to an empty string, so a patient with no related person or no name
                // still gets a caption.
                string name = Person?.Name ?? string.Empty;
                // Trim runs only when the record number is added: with no person and MRN 123 the
                // result is "(MRN 123)" rather than " (MRN 123)". With an empty MRN the name comes
                // back untrimmed.
                return string.IsNullOrEmpty(MedicalRecordNumber) ? name : (name + " (MRN " + MedicalRecordNumber + ")").Trim();
            }
        }
    }

    public class PatientFactory : ObjectFactory<Patient>
    {
        public PatientFactory(ObjectContext context) : base(context) { }
    }
}
