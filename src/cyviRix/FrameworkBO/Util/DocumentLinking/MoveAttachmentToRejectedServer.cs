using System;
using cyviRix.Framework.Util;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.DocumentLinking
{
    /// <summary>
    /// Moves a rejected attachment, on the server, into the 'Rejected' folder: the attachment type
    /// of that name, under which document linking lists the documents to link again.
    /// </summary>
    public static class MoveAttachmentToRejectedServer
    {
        /// <summary>
        /// The name of the attachment type that is the 'Rejected' folder.
        /// </summary>
        public const string RejectedFolderName = "Rejected";

        /// <summary>
        /// Gives the attachment the 'Rejected' attachment type in the context; the caller saves it.
        /// Returns false with the reason in errorMessage when the attachment or the folder does not
        /// exist; errorMessage is null on success.
        /// </summary>
        public static bool MoveAttachmentToRejected(ObjectContext objectContext, Guid userUid, Guid attachmentUid, out string errorMessage)
        {
            errorMessage = null;
            Attachment attachment = new AttachmentFactory(objectContext).FindObject(attachmentUid);
            if (attachment == null)
            {
                errorMessage = "The attachment " + attachmentUid + " could not be found.";
                return false;
            }

            ListAttachmentType rejectedFolder = new ListAttachmentTypeFactory(objectContext).FindFirst("Name = {0}", RejectedFolderName);
            if (rejectedFolder == null)
            {
                errorMessage = "The '" + RejectedFolderName + "' folder does not exist, so the attachment could not be moved.";
                return false;
            }

            attachment.AttachmentTypeUid = rejectedFolder.AttachmentTypeUid;
            Logging.LogMessage(Logging.MyLogger, "Attachment " + attachmentUid + " was moved to the '" + RejectedFolderName + "' folder by user " + userUid + ".");
            return true;
        }
    }
}
