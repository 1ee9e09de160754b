/*
 * Builds an AttachmentOutputMakeReady for each request, runs the matching MakeReady overload, and
 * returns it as IDisclosableAttachmentOutput. The parameterless constructor wires the server
 * implementations, which share one PrmServerTextControlFactory; the other constructor uses
 * whatever services the caller supplies. Each call gets a new AttachmentOutputMakeReady, so no
 * state about an attachment stays in the service between calls.
 */
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class AttachmentOutputMakeReadyService : IAttachmentOutputMakeReadyService
	{
		private readonly IAttachmentConverterService _converterService;
		private readonly IAttachmentOutputHeadersAndFootersService _ahafService;
		private readonly ITextControlFactory _textControlFactory;

		public AttachmentOutputMakeReadyService()
		{
			// The same factory instance is given to both server services.
			_textControlFactory = new FormattingTemplates.PrmServerTextControlFactory();
			_converterService = new ServerAttachmentConverterService(_textControlFactory);
			_ahafService = new ServerAttachmentOutputHeadersAndFootersService(_textControlFactory);
		}

		public AttachmentOutputMakeReadyService(IAttachmentConverterService converterService, IAttachmentOutputHeadersAndFootersService ahafService,
			cyviRix.FrameworkBO.Interfaces.ITextControlFactory textControlFactory)
		{
			_converterService = converterService;
			_ahafService = ahafService;
			_textControlFactory = textControlFactory;
		}

		public IDisclosableAttachmentOutput MakeReady(ObjectContext objectContext, Guid patientUid, string origFileNameWithExtension,
			byte[] documentBytes, string printedByName, Attachment attachment)
		{
			var disclosableAttachmentOutput = new AttachmentOutputMakeReady(_converterService, _ahafService, documentBytes, origFileNameWithExtension,
																			patientUid);
			// If the attachment has no formatting template, the returned output still holds the
			// original bytes and name.
			disclosableAttachmentOutput.MakeReady(objectContext, attachment, printedByName);
			return disclosableAttachmentOutput;
		}

		public IDisclosableAttachmentOutput MakeReady(ObjectContext objectContext, Guid patientUid, string origFileNameWithExtension, byte[] documentBytes, string printedByName, NeoDate visitDate)
		{
			var disclosableAttachmentOutput = new AttachmentOutputMakeReady(_converterService, _ahafService, documentBytes, origFileNameWithExtension, patientUid);
			// The visit-date overload has no template check, so headers and the conversion step
			// always run.
			disclosableAttachmentOutput.MakeReady(objectContext, printedByName, visitDate);
			return disclosableAttachmentOutput;
		}
	}
}
