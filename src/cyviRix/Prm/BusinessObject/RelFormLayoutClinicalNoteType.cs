/*
 * Wraps a row that ties a clinical note type and a data tag to a form layout. The layout is also
 * reachable as a related object, and the factory binds the type to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The form layout used for a data tag of a clinical note type.
    /// </summary>
    public partial class RelFormLayoutClinicalNoteType : EntityObject
    {
        public RelFormLayoutClinicalNoteType(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelFormLayoutClinicalNoteTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid ClinicalNoteTypeUid { get => Get<Guid>(); set => Set(value); }
        public string DataTag { get => Get<string>(); set => Set(value); }
        public Guid FormLayoutUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Calls GetRelated with the FormLayoutUid column on every read, so the layout follows
        /// whatever key was last set through FormLayoutUid.
        /// </summary>
        public ListFormLayout FormLayout => GetRelated<ListFormLayout>("FormLayoutUid");
    }

    public class RelFormLayoutClinicalNoteTypeFactory : ObjectFactory<RelFormLayoutClinicalNoteType>
    {
        public RelFormLayoutClinicalNoteTypeFactory(ObjectContext context) : base(context) { }
    }
}
