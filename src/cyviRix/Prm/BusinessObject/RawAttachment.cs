/*
 * Maps one data row to an attachment record whose primary key, content and ink image live in row
 * columns read and written through Get and Set, and pairs it with a factory bound to an object
 * context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The stored content of an attachment, with the ink drawn over it.
    /// </summary>
    public partial class RawAttachment : EntityObject
    {
        public RawAttachment(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RawAttachmentUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Get and Set name no column here, so each property uses the column of its own name.
        /// </summary>
        public byte[] AttachmentContent { get => Get<byte[]>(); set => Set(value); }
        public byte[] InkImage { get => Get<byte[]>(); set => Set(value); }
    }

    public class RawAttachmentFactory : ObjectFactory<RawAttachment>
    {
        public RawAttachmentFactory(ObjectContext context) : base(context) { }
    }
}
