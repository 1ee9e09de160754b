using System;
using System.Linq;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.Voice
{
    /// <summary>
    /// The transcription of a voice attachment, as RTF, and its merge into the note of the visit
    /// that the voice attachment belongs to.
    /// </summary>
    public class InNoteTextSection
    {
        /// <summary>
        /// The transcription as read from its file: RTF text.
        /// </summary>
        public string RawFileText { get; set; }

        /// <summary>
        /// Merges RawFileText, as HTML, into the physician comment section of the visit's note: its
        /// last visit comment, or a new one when the visit has none. The visit is visitUid or, when
        /// that is Guid.Empty, the visit that the voice attachment's group is linked to. With append
        /// the text follows what the section holds, otherwise it replaces it. Returns false, and
        /// merges nothing, when there is no text, attachment or visit. The caller saves the context.
        /// </summary>
        public bool MergeInNote(Guid voiceAttachmentUid, Guid visitUid, ObjectContext objectContext, bool append)
        {
            if (string.IsNullOrEmpty(RawFileText))
            {
                return false;
            }

            if (visitUid == Guid.Empty)
            {
                Attachment voiceAttachment = new AttachmentFactory(objectContext).FindObject(voiceAttachmentUid);
                if (voiceAttachment == null)
                {
                    return false;
                }
                RelAttachmentGroup visitLink = new RelAttachmentGroupFactory(objectContext)
                    .Find("AttachmentGroupUid = {0}", voiceAttachment.AttachmentGroupUid)
                    .FirstOrDefault(r => r.VisitUid != Guid.Empty);
                if (visitLink == null)
                {
                    return false;
                }
                visitUid = visitLink.VisitUid;
            }

            Visit visit = new VisitFactory(objectContext).FindObject(visitUid);
            if (visit == null)
            {
                return false;
            }

            VisitComment visitComment = visit.GetLastVisitComment();
            if (visitComment == null)
            {
                visitComment = new VisitCommentFactory(objectContext).CreateObject();
                visitComment.VisitUid = visit.VisitUid;
            }

            string html = StringConverts.ConvertRtfToHtml(RawFileText);
            visitComment.PhysicianCommentHTML = append ? visitComment.PhysicianCommentHTML + html : html;
            visitComment.LastModifiedDate = DateTime.Now;
            return true;
        }
    }
}
