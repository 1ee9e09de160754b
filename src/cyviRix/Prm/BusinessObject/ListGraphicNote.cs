/*
 * Wraps one data row as a graphic note keyed by GraphicNoteUid whose AttachmentContent column is
 * exposed as a raw byte array; the paired factory binds ObjectFactory to this type for lookup and
 * creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "GraphicNoteUid")]
    public partial class ListGraphicNote : EntityObject
    {
        public ListGraphicNote(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid GraphicNoteUid { get => Get<Guid>(); set => Set(value); }
        public byte[] AttachmentContent { get => Get<byte[]>(); set => Set(value); }
    }

    public class ListGraphicNoteFactory : ObjectFactory<ListGraphicNote>
    {
        public ListGraphicNoteFactory(ObjectContext context) : base(context) { }
    }
}
