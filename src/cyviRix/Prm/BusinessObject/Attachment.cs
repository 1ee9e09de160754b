/*
 * Represents a stored attachment. It holds its group and type, names and file details, content
 * type and size, binary content and thumbnail, strike-out and approval state, printing options,
 * and keys to a formatting template, CDA section, graphic note and raw attachment. Values pass
 * through Get and Set. Navigation properties resolve the group, graphic note, raw attachment and
 * first approval record, and FileNameWithExtension builds a name from FileName and FileExtension.
 */
using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Attachment : EntityObject
    {
        public Attachment(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AttachmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid AttachmentGroupUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// AttachmentTypeUid is nullable here, while the AttachmentTypeUid on AttachmentGroup is
        /// not.
        /// </summary>
        public Guid? AttachmentTypeUid { get => Get<Guid?>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string FileName { get => Get<string>(); set => Set(value); }
        public string FileExtension { get => Get<string>(); set => Set(value); }
        public string FilePath { get => Get<string>(); set => Set(value); }
        public string AttachmentContentType { get => Get<string>(); set => Set(value); }
        public int AttachmentContentSize { get => Get<int>(); set => Set(value); }
        public int? AttachmentContentSizeNull { get => Get<int?>("AttachmentContentSize"); set => Set(value, "AttachmentContentSize"); }
        public byte[] AttachmentData { get => Get<byte[]>(); set => Set(value); }
        public byte[] ThumbnailAttachmentContent { get => Get<byte[]>(); set => Set(value); }
        public bool StrikeOut { get => Get<bool>(); set => Set(value); }
        public string StrikeOutNotes { get => Get<string>(); set => Set(value); }
        public bool Approved { get => Get<bool>(); set => Set(value); }
        public PrintingOptions PrintingOptions { get => Get<PrintingOptions>(); set => Set(value); }
        public Guid FormattingTemplateUid { get => Get<Guid>(); set => Set(value); }
        public Guid CDASectionUid { get => Get<Guid>(); set => Set(value); }
        public Guid GraphicNoteUid { get => Get<Guid>(); set => Set(value); }
        public Guid RawAttachmentUid { get => Get<Guid>(); set => Set(value); }
        public AttachmentGroup AttachmentGroup => GetRelated<AttachmentGroup>("AttachmentGroupUid");
        public ListGraphicNote GraphicNote => GetRelated<ListGraphicNote>("GraphicNoteUid");
        public RawAttachment RawAttachment => GetRelated<RawAttachment>("RawAttachmentUid");
        /// <summary>
        /// Fetches the approvals related through AttachmentUid and takes the first one. The result
        /// is null when there are none, and any further approvals are ignored.
        /// </summary>
        public AttachmentApproval AttachmentApprovalAttachment => GetRelatedList<AttachmentApproval>("AttachmentUid").FirstOrDefault();

        /// <summary>The file name with FileExtension appended, unless the name already ends with it.</summary>
        public string FileNameWithExtension
        {
            // Returns FileName unchanged when it is null, when the extension is null or empty, or
            // when the name already ends with the extension ignoring case. Otherwise it appends
            // the extension exactly as stored. Example: "scan" with ".pdf" gives "scan.pdf", and
            // "SCAN.PDF" with ".pdf" stays "SCAN.PDF". "scan" with "pdf" gives "scanpdf", since no
            // dot is added.
            get
            {
                string fileName = FileName;
                string extension = FileExtension;
                if (fileName == null || string.IsNullOrEmpty(extension) || fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    return fileName;
                return fileName + extension;
            }
        }
    }

    public class AttachmentFactory : ObjectFactory<Attachment>
    {
        public AttachmentFactory(ObjectContext context) : base(context) { }
    }
}
