using System;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Makes an attachment ready to be disclosed or printed: the disclosure header and footer, then RTF
    /// to PDF.
    /// </summary>
    public interface IAttachmentOutputMakeReadyService
    {
        /// <summary>For a stored attachment; one without a formatting template comes back as it is.</summary>
        IDisclosableAttachmentOutput MakeReady(ObjectContext objectContext, Guid patientUid, string origFileNameWithExtension,
            byte[] documentBytes, string printedByName, Attachment attachment);

        /// <summary>For a document of a visit on the given date.</summary>
        IDisclosableAttachmentOutput MakeReady(ObjectContext objectContext, Guid patientUid, string origFileNameWithExtension,
            byte[] documentBytes, string printedByName, NeoDate visitDate);
    }
}
