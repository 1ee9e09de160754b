/*
 * Maps one clinical note type list entry, a name keyed by ClinicalNoteTypeUid as the Entity
 * attribute declares. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ClinicalNoteTypeUid")]
    public partial class ListClinicalNoteType : EntityObject
    {
        public ListClinicalNoteType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ClinicalNoteTypeUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListClinicalNoteTypeFactory : ObjectFactory<ListClinicalNoteType>
    {
        public ListClinicalNoteTypeFactory(ObjectContext context) : base(context) { }
    }
}
