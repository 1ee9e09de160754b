using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using TXTextControl;

namespace FrameworkBO.FormattingTemplates
{
    public partial class TemplateInterpreter
    {
        /// <summary>
        /// Fills a "Generate Assessment Forms ..." field with the assessment forms of the visit, in
        /// display order: each one rendered with the AssessmentForm template the field names
        /// (Guid="..."), or, when it names none, as a line saying who documented the form and when.
        /// A container that is not a visit has no forms.
        /// </summary>
        private void InsertAssessmentFormTemplates(ITextControl textControl, TextField insertAtField, ListFormattingTemplate container, Guid containerUid)
        {
            Guid templateUid = IsolateGuid(insertAtField.Name);
            ListFormattingTemplate formTemplate = templateUid == Guid.Empty ? null : new ListFormattingTemplateFactory(container.Context).FindObject(templateUid);
            List<VisitAssessmentForm> forms = container.RootObjectType == "Visit"
                ? new VisitAssessmentFormFactory(container.Context).Find("VisitUid = {0}", containerUid).OrderBy(f => f.DisplayOrder).ToList()
                : new List<VisitAssessmentForm>();

            // The field is emptied and unnamed first, so it is not taken for an insert point again.
            insertAtField.Text = "";
            insertAtField.Name = "";

            if (formTemplate == null)
            {
                StringBuilder buffer = new StringBuilder();
                foreach (VisitAssessmentForm form in forms)
                {
                    FormatAssessmentFormDefault(buffer, form);
                }
                insertAtField.Text = buffer.ToString().Trim();
                return;
            }

            // Each form is rendered in a control of the same kind and loaded after the one before.
            textControl.Select(insertAtField.Start, insertAtField.Length);
            foreach (VisitAssessmentForm form in forms)
            {
                TemplateInterpreter ti = new TemplateInterpreter(uiParameters);
                ti.RestrictedPatientItems = RestrictedPatientItems;
                string source;
                using (ITextControl tempTX = (ITextControl)Activator.CreateInstance(textControl.GetType()))
                {
                    tempTX.Create();
                    ti.Interpret(formTemplate, form.VisitAssessmentFormUid, tempTX, true, localContext, null, null);
                    tempTX.Save(out source, StringStreamType.RichTextFormat);
                }
                textControl.Selection.Load(source, StringStreamType.RichTextFormat);
            }
        }

        /// <summary>
        /// Puts the attachments of an AttachmentContent element (BinaryFile="true",
        /// AttachmentUids="uid,uid") in place of the field: pictures as images (a graphic note with
        /// its ink drawn on), RTF and HTML files as their content, text and XML files as text, PDF
        /// and Word files through a control of the same kind. Stricken attachments are left out
        /// unless the template parameters include them; one that cannot be printed is named instead.
        /// </summary>
        private void InsertAttachmentContent(XElement node, TextField field, ITextControl textControl)
        {
            string uids = XUtil.GetAttributeValue(node, "AttachmentUids");
            field.Text = string.Empty;
            textControl.Select(field.Start - 1, 0);

            foreach (string text in uids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid uid;
                if (!Guid.TryParse(text.Trim(), out uid))
                {
                    continue;
                }
                Attachment attachment = new AttachmentFactory(localContext).FindObject(uid);
                if (attachment == null || (attachment.StrikeOut && !tpParameters.IncludeStrickenAttachments))
                {
                    continue;
                }

                string name = string.IsNullOrEmpty(attachment.Name) ? attachment.FileName : attachment.Name;
                RawAttachment raw = attachment.RawAttachment;
                ListGraphicNote graphic = attachment.GraphicNote;
                byte[] content = raw?.AttachmentContent;
                int size = content?.Length ?? 0;
                string type = RationalizeContentType(attachment.AttachmentContentType, null, size);
                string error = null;

                if (PrintableImage(type, graphic, size))
                {
                    if (graphic != null)
                    {
                        using (System.Drawing.Image image = CombineImageAndInk(raw, graphic, null))
                        {
                            if (image != null)
                            {
                                textControl.Selection.Load(ImageToRTFString(image), StringStreamType.RichTextFormat);
                            }
                            else
                            {
                                error = "Unable to include image: " + name;
                            }
                        }
                    }
                    else
                    {
                        error = CreateImageFromFile(attachment, raw, textControl, type, localContext);
                    }
                }
                else if (content != null && AppendableFile(type))
                {
                    string fileText = Encoding.UTF8.GetString(content);
                    if (RtfFile(type))
                    {
                        textControl.Selection.Load(fileText, StringStreamType.RichTextFormat);
                    }
                    else if (HTMLFile(type))
                    {
                        textControl.Selection.Load(fileText, StringStreamType.HTMLFormat);
                    }
                    else
                    {
                        textControl.Selection.Text = fileText + "\n";
                    }
                }
                else if (content != null && LoadableFile(type) && (!PDFFile(type) || size < maxPDFAttachmentAllowed))
                {
                    BinaryStreamType format = PDFFile(type) ? BinaryStreamType.AdobePDF
                        : WordXMLFile(type) || (WordFile(type) && content.Length > 1 && ReallyDocx(content[0], content[1])) ? BinaryStreamType.WordprocessingML
                        : BinaryStreamType.MSWord;
                    try
                    {
                        using (ITextControl loaded = (ITextControl)Activator.CreateInstance(textControl.GetType()))
                        {
                            loaded.Create();
                            loaded.Load(content, format);
                            byte[] document;
                            loaded.Save(out document, BinaryStreamType.InternalFormat);
                            textControl.Selection.Load(document, BinaryStreamType.InternalFormat);
                        }
                    }
                    catch (Exception e)
                    {
                        error = "Unable to include " + name + ": " + e.Message;
                    }
                }
                else
                {
                    error = "Attachment " + name + " can not be printed.";
                }

                if (!string.IsNullOrEmpty(error))
                {
                    textControl.Selection.Text = error + "\n";
                }
            }
        }
    }
}
