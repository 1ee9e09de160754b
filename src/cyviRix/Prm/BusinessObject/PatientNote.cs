/*
 * Maps a patient note row keyed by Uid, with its patient, RTF text, creation time and last
 * modifier. PatientNoteFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A note on a patient; Note holds RTF.
    /// </summary>
    [Entity(PrimaryKey = "Uid")]
    public partial class PatientNote : EntityObject
    {
        public PatientNote(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// The key column is Uid rather than PatientNoteUid, matching PrimaryKey on the Entity
        /// attribute.
        /// </summary>
        public Guid Uid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public string Note { get => Get<string>(); set => Set(value); }
        public DateTime CreatedDateTime { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    public class PatientNoteFactory : ObjectFactory<PatientNote>
    {
        public PatientNoteFactory(ObjectContext context) : base(context) { }
    }
}
