/*
 * Turns one attachment group into XML elements that describe its attachments, and separately lists
 * the attachment uids linked to a patient or a visit. Load first calls LoadData, which resolves a
 * RelAttachmentGroup into _relAttachmentGroup, and then calls FormatElements, which writes every
 * element from that field. Most per-attachment values are built by small formatters and merged by
 * FormatAttachmentsWithDelimiter. One Load overload writes into a writer the caller supplies; the
 * other starts its own output, and Save finishes that output and returns it as a string. Navigate
 * uses only the object context: it walks link rows to groups and then to attachments.
 */
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util.ChartAccess;
using Neo.Core;
using Neo.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace FrameworkBO.Util.DataFormatters
{
	public class AttachmentContentSource : ContentSourceBase
	{
		/// <summary>
		/// Each member's ToString() is used as an XML element name, so renaming a member changes
		/// the written output.
		/// </summary>
		public enum FieldNames
		{
			AttachmentGroupUid,
			AttachmentGroupName,
			AttachmentGroupLastModifiedDate,
			AttachmentType,
			AttachmentUid,
			AttachmentText,
			AttachmentThumbnail,
			AttachmentContent,
			AttachmentDescription,
			AttachmentTechnicalDescription,
			AttachmentApprovalStatus,
		}

		/// <summary>
		/// Set by LoadData and read by FormatElements and all the formatters below, so they depend
		/// on a successful LoadData call first.
		/// </summary>
		RelAttachmentGroup _relAttachmentGroup = null;

		public AttachmentContentSource()
		{
		}

		/// <summary>
		/// Writes the elements straight into the caller's writer with no wrapping element; if
		/// LoadData fails, nothing is written.
		/// </summary>
		public override void Load(System.Xml.XmlTextWriter inWriter, string prefix, Neo.Core.ObjectContext context, 
			string fieldsRequestedDocument, Guid attachmentGroupUid, string data, string fieldParameters)
		{
			writer = inWriter;
			Prefix = prefix;

			// Only the first context supplied is kept; while objectContext is already set, later
			// context arguments are ignored.
			if (objectContext == null)
			{
				objectContext = context;
			}

			if (LoadData(objectContext, attachmentGroupUid, fieldsRequestedDocument))
			{
				FormatElements();
			}
		}

		/// <summary>
		/// Starts output with InitializeOutput and wraps the elements in an "Attachment" element;
		/// when LoadData fails, no output is started.
		/// </summary>
		public override void Load(Neo.Core.ObjectContext context, string fieldsRequestedDocument, Guid attachmentGroupUid, string data, string fieldParameters)
		{
			if (objectContext == null)
			{
				objectContext = context;
			}

			if (LoadData(objectContext, attachmentGroupUid, fieldsRequestedDocument))
			{
				InitializeOutput();
				writer.WriteStartElement("Attachment");
				FormatElements();
				writer.WriteEndElement();
			}
		}

		public override string Save()
		{
			// Save returns an empty string while no writer has been set, for example when Load
			// found nothing before any writer existed.
			if (writer == null)
			{
				return "";
			}

			return TerminateOutput();
		}

		/// <summary>
		/// Returns the uids of attachments in groups linked to the given patient or visit; any
		/// other fromRootObject value gives an empty list.
		/// </summary>
		public override List<Guid> Navigate(Neo.Core.ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
		{
			List<Guid> attachmentUids = new List<Guid>();

			if (objectContext == null)
			{
				objectContext = context;
			}

			// Find the Attachments
			if (fromRootObject == "Patient")
			{
				RelAttachmentGroupFactory ragFactory = new RelAttachmentGroupFactory(objectContext);
				var relAttachmentGroups = ragFactory.Find("PersonUid = {0}", fromUid);

				AttachmentGroupFactory attachmentGroupFactory = new AttachmentGroupFactory(objectContext);

				AttachmentFactory attachmentFactory = new AttachmentFactory(objectContext);

				foreach (RelAttachmentGroup relAttachmentGroup in relAttachmentGroups)
				{
					AttachmentGroup attachmentGroup = attachmentGroupFactory.FindObject(relAttachmentGroup.AttachmentGroupUid);
					// The filter is a substring test, so a group is kept only if its type uid's
					// text appears anywhere in querySpecification, such as in a comma-separated
					// list of uids. A null or empty specification keeps every group.
					if (querySpecification != null && querySpecification.Length > 0)
					{
						string typeUid = attachmentGroup.AttachmentTypeUid.ToString();
						if (!querySpecification.Contains(typeUid))
						{
							continue;			// skip this AttachmentGroup
						}			
					}

					var filteredAttachments = attachmentFactory.Find("AttachmentGroupUid = {0}", attachmentGroup.AttachmentGroupUid);

					if (filteredAttachments != null && filteredAttachments.Count > 0)
					{
						foreach (Attachment attachment in filteredAttachments)
						{
							attachmentUids.Add(attachment.AttachmentUid);
						}
					}
				}
			}
			else if (fromRootObject == "Visit")
			{
				RelAttachmentGroupFactory ragFactory = new RelAttachmentGroupFactory(objectContext);
				var relAttachmentGroups = ragFactory.Find("VisitUid = {0}", fromUid);

				AttachmentGroupFactory attachmentGroupFactory = new AttachmentGroupFactory(objectContext);
				AttachmentFactory attachmentFactory = new AttachmentFactory(objectContext);

				if (relAttachmentGroups != null && relAttachmentGroups.Count > 0)
				{
					foreach (RelAttachmentGroup relAttachmentGroup in relAttachmentGroups)
					{
						var attachmentGroups = attachmentGroupFactory.Find("AttachmentGroupUid = {0}", relAttachmentGroup.AttachmentGroupUid);

						// A link is used only when exactly one group matches its uid; zero or
						// several matches skip that link.
						if (attachmentGroups != null && attachmentGroups.Count == 1)
						{
							if (!string.IsNullOrEmpty(querySpecification))
							{
								string typeUid = attachmentGroups[0].AttachmentTypeUid.ToString();
								if (!querySpecification.Contains(typeUid))
								{
									continue;			// skip this AttachmentGroup
								}
							}

							var filteredAttachments = attachmentFactory.Find("AttachmentGroupUid = {0}", attachmentGroups[0].AttachmentGroupUid);

							if (filteredAttachments != null && filteredAttachments.Count > 0)
							{
								foreach (Attachment attachment in filteredAttachments)
								{
									attachmentUids.Add(attachment.AttachmentUid);
								}
							}
						}
					}
				}
			}

			return attachmentUids;
		}

		/// <summary>
		/// Uses one of two lookup strategies, chosen by UseContextObjects, and returns true exactly
		/// when _relAttachmentGroup ends up set.
		/// </summary>
		private bool LoadData(ObjectContext context, Guid attachmentGroupUid, string fields)
		{
			if (objectContext == null)
			{
				objectContext = context;
			}

			if (UseContextObjects)
			{
				RelAttachmentGroupFactory ragFactory = new RelAttachmentGroupFactory(objectContext);

				// First, check in the context to see if the object exists
				_relAttachmentGroup = ragFactory.FindFirst("AttachmentGroupUid={0}", attachmentGroupUid);

				// The guid matched a group uid, so the link is already loaded.
				if (_relAttachmentGroup != null)
				{
					return true;
				}

				// Otherwise the guid is treated as an attachment uid: the attachment is loaded
				// from the context or the table, and the code follows its group to the group's
				// first link row.
				Guid uid = attachmentGroupUid;

				Attachment attachment = objectContext.GetObjectFromTable<Attachment>(uid,
					ObjectContext.LoadRules.Context |
					ObjectContext.LoadRules.Table);
					
				_relAttachmentGroup = attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup.FirstOrDefault();

				if (_relAttachmentGroup == null)
				{
					return false;
				}
			}
			else
			{
				// Tries the guid as a group uid through a named query; if that finds nothing, it
				// retries with a second query that takes the guid as an attachment uid and keeps
				// the first result.
				_relAttachmentGroup = objectContext.FetchObjectGraph<RelAttachmentGroup>("LoadAttachmentFromAttachmentGroupUid", "@guid", attachmentGroupUid);

				if (_relAttachmentGroup == null)
				{
					RelAttachmentGroupFactory ragFactory = new RelAttachmentGroupFactory(objectContext);
					var relAttachmentGroups = ragFactory.FetchEntityList("LoadAttachmentFromAttachmentUid", "@guid", attachmentGroupUid);

					_relAttachmentGroup = relAttachmentGroups.FirstOrDefault();
				}

				if (_relAttachmentGroup == null)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Writes the elements in a fixed order. The thumbnail comes only from the group's first
		/// attachment, and it is left out when that attachment has no thumbnail content. First()
		/// throws if the group has no attachments.
		/// </summary>
		protected void FormatElements()
		{
			FormatElement(FieldNames.AttachmentGroupUid.ToString(), _relAttachmentGroup.AttachmentGroupUid.ToString());

			// The type name and " - " go before the group name only when the type uid is not
			// empty; for example, type "Scan" and group "Left knee" give "Scan - Left knee".
			string attachmentGroupName = ((_relAttachmentGroup.AttachmentGroup.AttachmentTypeUid.Equals(Guid.Empty)) ? "" : _relAttachmentGroup.AttachmentGroup.AttachmentType.Name + " - ") + _relAttachmentGroup.AttachmentGroup.Name;
			FormatElement(FieldNames.AttachmentGroupName.ToString(), attachmentGroupName);

			FormatDateNode(FieldNames.AttachmentGroupLastModifiedDate.ToString(), _relAttachmentGroup.AttachmentGroup.LastModifiedDate);

			FormatElement(FieldNames.AttachmentUid.ToString(), FormatAttachmentUids());

			FormatElement(FieldNames.AttachmentType.ToString(), FormatAttachmentType());

			FormatElement(FieldNames.AttachmentText.ToString(), FormatAttachmentText());

			FormatElement(FieldNames.AttachmentDescription.ToString(), FormatAttachmentDescription());

			// The element's text is a single space; the attachment uids are carried in the
			// attributes instead.
			FormatElement(FieldNames.AttachmentContent.ToString(), " ", GetAttachmentContentAttributes());

			FormatElement(FieldNames.AttachmentTechnicalDescription.ToString(), FormatAttachmentTechnicalDescription());

			FormatElement(FieldNames.AttachmentApprovalStatus.ToString(), FormatAttachmentApprovalStatus());

			Attachment attachment = _relAttachmentGroup.Attachments.First();

			if (attachment.ThumbnailAttachmentContent == null)
			{
				return;
			}

			string encodedThumbnail = ByteArrayToIntsString(attachment.ThumbnailAttachmentContent);

			// Attributes are passed as alternating name and value entries: Uid, Encoded and
			// Format.
			List<string> attList = new List<string>();
			attList.Clear();
			attList.Add("Uid");
			attList.Add(attachment.AttachmentUid.ToString());
			attList.Add("Encoded");
			attList.Add("true");
			attList.Add("Format");
			attList.Add("image");

			FormatElement(FieldNames.AttachmentThumbnail.ToString(), encodedThumbnail, attList);
		}

		private string FormatAttachmentUids()
		{
			// Every uid is joined with ", ", with no empty-check, unlike
			// FormatAttachmentsWithDelimiter.
			return string.Join(", ", _relAttachmentGroup.Attachments.Select(x => x.AttachmentUid).ToList());
		}

		/// <summary>
		/// Applies the callback to each attachment. If every result is null or empty, it returns an
		/// empty string; otherwise it joins all results, empties included, so ["", "Text"] gives ",
		/// Text".
		/// </summary>
		private string FormatAttachmentsWithDelimiter(RelAttachmentGroup rag, Func<Attachment, string> callback)
		{
			List<string> items = rag.Attachments.Select(callback).ToList();

			if (!items.All(string.IsNullOrEmpty))
			{
				return string.Join(", ", items);
			}

			return string.Empty;
		}

		private string FormatAttachmentType()
		{
			return FormatAttachmentsWithDelimiter(_relAttachmentGroup, FormatAttachmentType);
		}

		/// <summary>
		/// The checks run in order: struck out gives "Text"; no size but a file path gives
		/// "Unknown"; a graphic note or an image extension gives "Image"; any content type other
		/// than TXT, including a missing one, gives "AddIn"; TXT with raw data, a type uid and a
		/// positive size gives "Text"; anything else gives "Binary".
		/// </summary>
		private string FormatAttachmentType(Attachment attachment)
		{
			if (attachment.StrikeOut)
			{
				return "Text";
			}

			string contentType = "";
			if (attachment.AttachmentContentType != null)
			{
				contentType = TranslateContentType(attachment.AttachmentContentType);
			}

			// A missing or zero size with no file path falls through to the type checks below.
			if (attachment.IsDBNullValue("AttachmentContentSize") || attachment.AttachmentContentSize == 0)
			{
				if (!string.IsNullOrEmpty(attachment.FilePath))
				{
					return "Unknown";
				}
			}

			// EndsWith("IFF") accepts "TIFF" as well as "TIF" listed alone.
			if (attachment.GraphicNote != null || contentType == "JPEG" || contentType == "JPG" || contentType == "BMP" || contentType == "TIF" || contentType.EndsWith("IFF"))
			{
				return "Image";
			}

			if (contentType != "TXT")
			{
				return "AddIn";
			}

			if (attachment.RawAttachment != null && attachment.AttachmentTypeUid != Guid.Empty && attachment.AttachmentContentSize > 0)
			{
				return "Text";
			}

			return "Binary";
		}

		private string FormatAttachmentText()
		{
			return FormatAttachmentsWithDelimiter(_relAttachmentGroup, FormatAttachmentText);
		}

		/// <summary>
		/// Only struck-out attachments produce text, so the element stays empty when none are
		/// struck out.
		/// </summary>
		private string FormatAttachmentText(Attachment attachment)
		{
			StringBuilder buf = new StringBuilder();
			if (attachment.StrikeOut)
			{
				if (attachment.FileNameWithExtension != null)
				{
					buf.Append(attachment.FileNameWithExtension + ": ");
				}
				buf.Append("  This attachment struck from this patient's record. ");
				if (attachment.StrikeOutNotes != null)
				{
					buf.Append(attachment.StrikeOutNotes);
				}
			}
			return buf.ToString();
		}

		private string FormatAttachmentDescription()
		{
			return FormatAttachmentsWithDelimiter(_relAttachmentGroup, FormatAttachmentDescription);
		}

		/// <summary>
		/// A struck-out attachment is described as in FormatAttachmentText; any other attachment
		/// gets its group's type name, then "  In Group: " and "  Notes: " parts when these are
		/// present.
		/// </summary>
		private string FormatAttachmentDescription(Attachment attachment)
		{
			StringBuilder buf = new StringBuilder();

			if (attachment.StrikeOut)
			{
				if (attachment.FileNameWithExtension != null)
				{
					buf.Append(attachment.FileNameWithExtension + ": ");
				}
				buf.Append("  This attachment struck from this patient's record. ");
				if (attachment.StrikeOutNotes != null)
				{
					buf.Append(attachment.StrikeOutNotes);
				}
			}
			else
			{
				if (attachment.AttachmentGroup.AttachmentType?.Name != null)
				{
					buf.Append(attachment.AttachmentGroup.AttachmentType.Name);
				}
				if (attachment.AttachmentGroup.Name != null)
				{
					buf.Append("  In Group: " + attachment.AttachmentGroup.Name);
				}
				if (!string.IsNullOrEmpty(attachment.AttachmentGroup.Notes))
				{
					buf.Append("  Notes: " + attachment.AttachmentGroup.Notes);
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// Uids here are joined with "," and no space, unlike the ", " used in the AttachmentUid
		/// element.
		/// </summary>
		List<string> GetAttachmentContentAttributes()
		{
			List<string> attributes = new List<string>()
			{
				"AttachmentUids", string.Join(",", _relAttachmentGroup.Attachments.ToList().Select(x => x.AttachmentUid)),
				"BinaryFile", "True"
			};

			return attributes;
		}

		private string FormatAttachmentTechnicalDescription()
		{
			return FormatAttachmentsWithDelimiter(_relAttachmentGroup, FormatAttachmentTechnicalDescription);
		}

		/// <summary>
		/// FilePath takes priority over the file name, and the size is added only when
		/// AttachmentContentSizeNull is non-null and the size is positive.
		/// </summary>
		private string FormatAttachmentTechnicalDescription(Attachment attachment)
		{
			StringBuilder buf = new StringBuilder();

			if (attachment.FilePath != null)
			{
				buf.Append("Original file:  " + attachment.FilePath);
			}
			else if (attachment.FileNameWithExtension != null)
			{
				buf.Append("Original file:  " + attachment.FileNameWithExtension);
			}

			if (attachment.AttachmentContentSizeNull != null && attachment.AttachmentContentSize > 0)
			{
				buf.Append("  Size:  " + attachment.AttachmentContentSize.ToString());
			}

			return buf.ToString();
		}

		private string FormatAttachmentApprovalStatus()
		{
			return FormatAttachmentsWithDelimiter(_relAttachmentGroup, FormatAttachmentApprovalStatus);
		}

		/// <summary>
		/// Returns "Attachment is not approved." when there is no approval row, when Approved is
		/// false, or when both the approver and the date are null. When both are present, they are
		/// separated by one space.
		/// </summary>
		private string FormatAttachmentApprovalStatus(Attachment attachment)
		{
			if (attachment.AttachmentApprovalAttachment != null && attachment.Approved)
			{
				StringBuilder buf = new StringBuilder();

				if (!attachment.AttachmentApprovalAttachment.IsDBNullValue("ApprovedByUserPRMUid"))
				{
					buf.Append("Approved by: " + attachment.AttachmentApprovalAttachment.ApprovedByUserPRM.Person.FullNameFormal);
				}

				if (!attachment.AttachmentApprovalAttachment.IsDBNullValue("ApprovedDate"))
				{
					if (buf.Length > 0)
					{
						buf.Append(" ");
					}
					buf.Append("Approved on: " + attachment.AttachmentApprovalAttachment.ApprovedDate.ToString(dateFormatNumbersTime));
				}

				if (buf.Length > 0)
				{
					return buf.ToString();
				}
			}

			return "Attachment is not approved.";
		}

		/// <summary>
		/// Uppercases the value and removes dots, so ".jpg" becomes "JPG" to match the type checks
		/// in FormatAttachmentType.
		/// </summary>
		private string TranslateContentType(string rawContentType)
		{
			string contentType = rawContentType.ToUpper();
			return contentType.Replace(".", "");
		}
	}
}
