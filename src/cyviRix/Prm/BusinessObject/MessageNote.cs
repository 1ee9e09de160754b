/*
 * Entity wrapper over a DataRow for a note on a message. MessageUid ties the note to its message,
 * CreatedByUid names its author, and Note holds the text.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class MessageNote : EntityObject
    {
        public MessageNote(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MessageNoteUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid CreatedByUid { get => Get<Guid>(); set => Set(value); }
        public string Note { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class MessageNoteFactory : ObjectFactory<MessageNote>
    {
        public MessageNoteFactory(ObjectContext context) : base(context) { }
    }
}
