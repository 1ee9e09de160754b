/*
 * Prepares one attachment for disclosure: first it stamps headers and footers through the
 * header/footer service, then it passes the result to the converter service's RTF-to-PDF step.
 * Both MakeReady overloads look up the patient by patientUid in the ObjectContext, build print
 * parameters from either the attachment or the visit date, and store the service output as the
 * updated bytes. Once hasBeenUpdated is set the properties return the updated fields, so the
 * conversion receives the stamped bytes. The conversion still uses the original file name to
 * decide the type and to name the result.
 */
using FrameworkBO.FormattingTemplates;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;
using System.IO;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class AttachmentOutputMakeReady : IDisclosableAttachmentOutput
	{
		private readonly byte[] originalAttachmemtBytes;
		private readonly string originalFileExtension;
		private readonly string originalFileNameWithExtension;
		private readonly Guid patientUid;
		private bool hasBeenUpdated;
		private byte[] updatedAttachmentBytes;
		private string updatedFileExtension;
		private string updatedFileNameWithExtension;
		private readonly IAttachmentConverterService _converterService;
		private readonly IAttachmentOutputHeadersAndFootersService _ahafService;

		public AttachmentOutputMakeReady(IAttachmentConverterService converterService, IAttachmentOutputHeadersAndFootersService ahafService, byte[] bytes, string origFileNameWithExtension, Guid patientUid)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes", "attachment data is missing");

			originalAttachmemtBytes = bytes;
			originalFileNameWithExtension = origFileNameWithExtension;
			// The extension is worked out once here, so FileExtension can report it before any
			// update.
			originalFileExtension = FileNameHelper.GetExtensionFromFileName(origFileNameWithExtension);
			this.patientUid = patientUid;
			hasBeenUpdated = false;
			updatedAttachmentBytes = null;
			updatedFileNameWithExtension = string.Empty;
			_converterService = converterService;
			_ahafService = ahafService;
		}

		public byte[] AttachmentBytes => hasBeenUpdated ? updatedAttachmentBytes : originalAttachmemtBytes;

		public string FileNameWithExtension => hasBeenUpdated ? updatedFileNameWithExtension : originalFileNameWithExtension;

		public string FileExtension => hasBeenUpdated ? updatedFileExtension : originalFileExtension;

		public void MakeReady(ObjectContext objectContext, Attachment attachment, string printedByName)
		{
			// Attachments without a formatting template are returned with no header and no
			// conversion, and hasBeenUpdated stays false.
			if (attachment.FormattingTemplateUid == Guid.Empty)
				return;

			AddHeaderAndFooters(objectContext, attachment, printedByName);
			// AttachmentBytes now returns the header-stamped bytes, so those are what get
			// converted.
			ConvertContentsToPdfIfRequired(AttachmentBytes);
		}

		public void MakeReady(ObjectContext objectContext, string printedByName, NeoDate visitDate)
		{
			AddHeaderAndFooters(objectContext, printedByName, visitDate);
			ConvertContentsToPdfIfRequired(AttachmentBytes);
		}

		private void ConvertContentsToPdfIfRequired(byte[] origBytes)
		{
			// The type check uses the original name. With ServerAttachmentConverterService, a
			// non-RTF name returns the bytes passed in and the original name, so every updated
			// field is still filled.
			var convertedAttachment = _converterService.ConvertRtfToPdf(origBytes, originalFileNameWithExtension);
			updatedFileNameWithExtension = convertedAttachment.FileNameWithExtension;
			updatedFileExtension = FileNameHelper.GetExtensionFromFileName(updatedFileNameWithExtension);
			updatedAttachmentBytes = convertedAttachment.AttachmentBytes;
			hasBeenUpdated = true;
		}

		private void AddHeaderAndFooters(ObjectContext objectContext, Attachment attachment, string printedByName)
		{
			var patientFactory = new PatientFactory(objectContext);
			var patient = patientFactory.FindObject(patientUid);

			var parameters = AttachmentPrintParameters.Create(attachment, patient, printedByName);
			// This first call reads the original bytes and name. After the flag is set,
			// FileNameWithExtension is empty until ConvertContentsToPdfIfRequired runs, so that
			// step has to follow.
			updatedAttachmentBytes = _ahafService.AddHeadersAndFootersIfMissing(parameters, AttachmentBytes, FileNameWithExtension);
			hasBeenUpdated = true;
		}

		private void AddHeaderAndFooters(ObjectContext objectContext, string printedByName, NeoDate visitDate)
		{
			var patientFactory = new PatientFactory(objectContext);
			var patient = patientFactory.FindObject(patientUid);

			// Without an attachment the parameters come from the patient, the printer name and the
			// visit date.
			var parameters = AttachmentPrintParameters.CreateWithoutAttachment(patient, printedByName, visitDate);
			updatedAttachmentBytes = _ahafService.AddHeadersAndFootersIfMissing(parameters, AttachmentBytes, FileNameWithExtension);
			hasBeenUpdated = true;
		}
	}
}
