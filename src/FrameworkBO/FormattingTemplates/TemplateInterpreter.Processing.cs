/*
 * Fills a rich-text template loaded into a TX Text Control with data from content sources. It
 * works either on a header, with optional page numbers, or on a new body section. ProcessTemplate
 * drives the run: it stamps a fresh Guid on the control and prepares the header or the body. That
 * preparation groups the template's fields by content provider into field lists and pass-through
 * parameter strings. ProcessFieldsInTemplate then looks up each provider's formatter, calls it,
 * and hands the returned XML to ProcessField for each matching field, after which unfilled fields
 * are blanked, "[-]" markers and their empty lines are removed, and a page-count field replaces
 * "yyy". The processingHeader flag and the fieldsNeedingParms set are instance state these methods
 * share.
 */
using FrameworkBO.Util.DataFormatters.ContentSourceFormatters;
using cyviRix.ApplicationServer.Images;
using cyviRix.Framework;
using cyviRix.Framework.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject;
using Leadtools.Codecs;
using log4net;
using Neo.Core;
using Neo.Core.Qualifiers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Enum = System.Enum;

namespace FrameworkBO.FormattingTemplates
{
    public partial class TemplateInterpreter
    {
        /// <summary>
        /// These read-only flags report backing fields that the methods here never assign; they
        /// only expose values set elsewhere in the class.
        /// </summary>
        public bool FaxToReferringProvider { get { return faxToReferringProvider; } }
        public bool FaxToReferralProvider { get { return faxToReferralProvider; } }
        public bool FaxToPatient { get { return faxToPatient; } }
        public bool FaxToPrimaryCareProvider { get { return faxToPrimaryCareProvider; } }

        /// <summary>
        /// UID uniquely identifies the generation being performed
        /// </summary>
        public Guid Uid { get { return generationUid; } }

        #region Masking

        /// <summary>
        /// Items restricted with the current user's patient case
        /// once set, the UID will be included to each content source call
        /// </summary>
        public RestrictedPatient RestrictedPatientItems { get { return restrictedPatientItems; } set { restrictedPatientItems = value; } }
        public bool AnyItemsRestricted { get { return anyItemsRestricted; } }
        /// <summary>
        /// Specifies whether or not to create Index for hyper linking.<br />
        /// <b>NOTE:</b> Text Control 16-23 has bug where <font color="DarkOrange">text must be in text fields to hyper link</font>.<br />
        /// Therefore, for TX display this property must be set true.
        /// </summary>
        public bool CreateIndex
        {
            get { return createIndex; }
            // ProcessFieldsInTemplate reads the backing field after each formatter's result is
            // parsed and, when true, calls BuildIndex with that formatter's root element and name.
            set { createIndex = value; }
        }
        /// <summary>
        /// Specifies whether to keep FieldNames in a visit text for redisplay of a visit text when navigating
        /// forward and back.
        /// </summary>
        public bool FromVisitText
        {
            get { return fromVisitText; }
            // BlankOutEmptyFields reads this. When it is false, each filled body field loses its
            // name after processing, so only a true value keeps the names needed for redisplay.
            set { fromVisitText = value; }
        }

        #endregion

        /// <summary>
        /// Fills one template into the control and returns the section it occupies: the new body
        /// section, or in header mode the section passed in, which may be null. The uid argument is
        /// passed down to content sources and embedded templates, while the Guid stamped on the
        /// control is new for every call. The steps depend on their order: fields are collected
        /// while preparing, then filled, then blanked and stripped, and the page-count marker is
        /// replaced only after the header text exists.
        /// </summary>
        private TXTextControl.Section ProcessTemplate(ListFormattingTemplate template,
                                                                      Guid uid,
                                                                      ITextControl textControl,
                                                                      IEnumerable<GenericBusinessObject> subObjects = null,
                                                                      TXTextControl.Section sectionForHeaderFooter = null)
        {
            TXTextControl.Section currentSection = null;

            // Both are keyed by content provider name: the first holds that provider's field list,
            // the second its pass-through parameters. Preparation fills them and
            // ProcessFieldsInTemplate consumes them.
            Dictionary<String, StringBuilder> contentFieldNames = new Dictionary<string, StringBuilder>();
            Dictionary<String, StringBuilder> passthruParms = new Dictionary<string, StringBuilder>();

            // headerOrFooterToSetPageNumbers is whichever part holds the "yyy" page-count marker;
            // it stays null when no page numbering is configured.
            TXTextControl.HeaderFooter headerFooterTX = null,
                                       headerOrFooterToSetPageNumbers = null,
                                       footerFooterTX = null;

            // A new Guid for each call, exposed through Uid and stored in the control's Tag, so
            // repeated runs of the same template can be told apart.
            this.generationUid = Guid.NewGuid();
            textControl.Tag = this.generationUid;

            // Template parameters are applied before any template text is loaded; a DB null column
            // skips this step entirely.
            if (!template.IsDBNullValue("TemplateParameters"))
            {
                SetupTemplateParameters(XUtil.TryParse(template.TemplateParameters, true), textControl);
            }

            TXTextControl.HeaderFooterCollection currentHeaderFooterCollection = null;

            // processingHeader is instance state, so the caller picks the mode before calling. The
            // header path works on the given section's headers and footers, or on the control's
            // own when no section is given.
            if (processingHeader)
            {
                currentHeaderFooterCollection = sectionForHeaderFooter != null ? sectionForHeaderFooter.HeadersAndFooters : textControl.HeadersAndFooters;
                PrepareHeaderSection(currentHeaderFooterCollection, out headerFooterTX, out headerOrFooterToSetPageNumbers, out footerFooterTX, template, contentFieldNames, passthruParms);
                if (sectionForHeaderFooter != null)
                {
                    // Turning off the link to the previous section gives this section a header and
                    // footer of its own instead of sharing the previous section's.
                    if (headerFooterTX != null) headerFooterTX.ConnectedToPrevious = false;
                    if (footerFooterTX != null) footerFooterTX.ConnectedToPrevious = false;
                }
                currentSection = sectionForHeaderFooter;
            }
            else
            {
                currentSection = PrepareBodySection(template, uid, textControl, contentFieldNames, passthruParms);
            }

            // With no content-provider fields there is nothing to query, so the database lookup is
            // skipped; blanking and whitespace removal still run.
            if (contentFieldNames.Count > 0)
            {
                ProcessFieldsInTemplate(template, uid, textControl, contentFieldNames, headerFooterTX, passthruParms, subObjects);
            }

            // Must run after filling: only fields still showing "[[" placeholder text are treated
            // as empty, and RemoveWhitespace depends on the "[-]" marker written here.
            BlankOutEmptyFields(textControl, currentHeaderFooterCollection);
            RemoveWhitespace(textControl);

            // Only header runs with page numbering replace the "yyy" marker; body runs never touch
            // page numbers.
            if (processingHeader && pageNumberLocation != null && headerOrFooterToSetPageNumbers != null)
            {
                ResetPageNumbers(textControl, headerOrFooterToSetPageNumbers);
            }

            // Leaves an empty selection at position 1 after all the selections made while filling
            // and stripping.
            textControl.Select(1, 0);
            // The codec and image objects are released only when the flag reports that they were
            // created.
            if (prmImageInitialized)
            {
                rasterCodecs.Dispose();
                prmImage.Dispose();
            }
            return currentSection;

        }

        /// <summary>
        /// Adds a header to the collection, optionally builds the page-number line, loads the
        /// template RTF after it, and records the header's content-provider fields. headerTX is
        /// always the new header. footerTX and headOrFoot stay null unless both a page-number
        /// location and a style are set.
        /// </summary>
        private void PrepareHeaderSection(TXTextControl.HeaderFooterCollection currentHeaderFooterCollection,
            out TXTextControl.HeaderFooter headerTX,
            out TXTextControl.HeaderFooter headOrFoot,
            out TXTextControl.HeaderFooter footerTX,
            ListFormattingTemplate template,
            Dictionary<String, StringBuilder> contentFieldNames,
            Dictionary<String, StringBuilder> passthruParms)
        {
            currentHeaderFooterCollection.Add(TXTextControl.HeaderFooterType.Header);
            headerTX = currentHeaderFooterCollection.GetItem(TXTextControl.HeaderFooterType.Header);
            footerTX = null;
            headOrFoot = null;
            if (pageNumberLocation != null && pageNumberStyle != null)
            {
                footerTX = AddFooter(currentHeaderFooterCollection, pageNumberLocation, pageNumberStyle);

                // A location starting with "Top" writes the page number into the header itself.
                // Any other location makes the footer from AddFooter the part that
                // ResetPageNumbers later searches for "yyy".
                if (pageNumberLocation.StartsWith("Top"))
                {
                    headOrFoot = headerTX;

                    headOrFoot.Selection = new TXTextControl.Selection();
                    // The style must contain "xxx"; the text before it is written first. Example:
                    // the style "Page xxx of yyy" writes "Page ", then the page-number field, then
                    // " of yyy" and a newline.
                    headOrFoot.Selection.Text = pageNumberStyle.Substring(0, pageNumberStyle.IndexOf("xxx"));

                    // The page number is shown in digits, like the page count that
                    // ResetPageNumbers later adds wherever "yyy" appears.
                    TXTextControl.PageNumberField pageField = new TXTextControl.PageNumberField(1, TXTextControl.NumberFormat.Unicoded);

                    headOrFoot.PageNumberFields.Add(pageField);

                    //now insert the rest of the page display which is must be done after page number field
                    headOrFoot.Selection = new TXTextControl.Selection(headOrFoot.Selection.Text.Length, 1); //move to end of where page number has been written
                    headOrFoot.Selection.Text = pageNumberStyle.Substring(pageNumberStyle.IndexOf("xxx") + 3) + "\n"; //content after insert plus new line
                    headOrFoot.Selection = new TXTextControl.Selection(0, headOrFoot.Selection.Text.Length);//select the header footer to move to right and center

                    // Alignment comes from the location's suffix; a suffix other than Center or
                    // Right leaves the default alignment.
                    if (pageNumberLocation.EndsWith("Center"))
                    {
                        headOrFoot.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Center;
                    }
                    else if (pageNumberLocation.EndsWith("Right"))
                    {
                        headOrFoot.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Right;
                    }

                }
                else
                {
                    headOrFoot = footerTX;
                }
            }

            // The template is loaded after any page-number text already in the header, so the
            // numbering line stays above the template content.
            headerTX.Selection = new TXTextControl.Selection(headerTX.Selection.Text.Length, 1);
            headerTX.Selection.Load(template.Template, TXTextControl.StringStreamType.RichTextFormat);

            // Only fields whose names carry a content provider are collected; inserted-template
            // fields ("[|[", "[{[") and Checkbox fields are skipped.
            foreach (TXTextControl.TextField field in headerTX.TextFields)
            {
                TXTextControlUtil.FieldInfo info = new TXTextControlUtil.FieldInfo(field);
                if (field.Name.StartsWith("[|[") || field.Name.StartsWith("[{[")
                    || field.Name.StartsWith("Checkbox")) continue;
                string contentFormatterName = info.ContentProvider;
                if (string.IsNullOrEmpty(contentFormatterName)) continue;

                string fieldName = info.Name;
                // A name containing Layout="Mapped" marks the field as needing pass-through
                // parameters. The set is instance state, so marks added by earlier runs still
                // count here.
                if (field.Name.Contains("Layout=\"Mapped\""))
                {
                    fieldsNeedingParms.Add(fieldName);
                }
                if (contentFieldNames.ContainsKey(contentFormatterName))
                {
                    StringBuilder sb;
                    if (contentFieldNames.TryGetValue(contentFormatterName, out sb))
                    {
                        // Each field is appended as a <Field Name=.../> string; a field name that
                        // repeats is appended again.
                        sb.Append("<Field Name=" + fieldName + " />");
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(
                        "<Field Name=" + fieldName + " />"
                        );
                    contentFieldNames.Add(contentFormatterName, sb);

                    // Pass-through parameters are recorded only when a provider is first seen, so
                    // later mapped header fields of the same provider add none.
                    if (fieldsNeedingParms.Contains(fieldName) && !passthruParms.ContainsKey(contentFormatterName))
                    {
                        StringBuilder pt = new StringBuilder();
                        pt.Append(FormatPassthru(fieldName, field.Name));
                        passthruParms.Add(contentFormatterName, pt);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the TX Section that is for the body of this template (as opposed to header and footer which also get their own semi-sections)
        /// </summary>
        private TXTextControl.Section PrepareBodySection(ListFormattingTemplate template,
            Guid uid,
            ITextControl textControl,
            Dictionary<String, StringBuilder> contentFieldNames,
            Dictionary<String, StringBuilder> passthruParms)
        {
            //add a section
            textControl.Select(textControl.Text.Length, 1);
            // The new section starts on a new page, and the template RTF is loaded at the end of
            // the control's existing text.
            var currentSection = textControl.Sections.AddAndGet(TXTextControl.SectionBreakKind.BeginAtNewPage);
            textControl.Select(textControl.Selection.Text.Length, 1);
            textControl.Selection.Load(template.Template, TXTextControl.StringStreamType.RichTextFormat);

            //two passes of the fields, one for embedded templates, then content sources
            //having the template embedded inside content source fields is not supported
            foreach (TXTextControl.TextField field in textControl.TextFields)
            {
                // First pass: fields whose text starts with "[|[" go to InsertTemplate. Running
                // this pass first means the collecting pass below walks the control's fields after
                // those insertions.
                if (field.Text.Length > 0)
                {
                    if (field.Text.StartsWith("[|["))
                    {
                        InsertTemplate(textControl, field, template, uid);
                    }
                }
            }

            //second pass of the fields, find the fields that need passthru parameters
            //and collect the content formatter names and field names
            foreach (TXTextControl.TextField field in textControl.TextFields)
            {
                // A field without a name cannot carry a provider and is ignored.
                if (field.Name.Length < 1) continue;
                // The skip applies only to fields that have text. An empty-text field whose name
                // starts with "[{[" or "Checkbox" goes on to the checks below.
                if (field.Text.Length > 0 && (field.Text.StartsWith("[|[") || field.Name.StartsWith("[{[") || field.Name.StartsWith("Checkbox"))) continue; //field is from an inserted template or checkbox
                TXTextControlUtil.FieldInfo info = new TXTextControlUtil.FieldInfo(field);

                // A mapped field is recorded before the provider check, so it is marked even when
                // it names no provider.
                bool mapped = field.Name.Contains("Layout=\"Mapped\"");
                if (mapped)
                {
                    fieldsNeedingParms.Add(info.Name);
                }

                if (string.IsNullOrEmpty(info.ContentProvider)) continue; //need at least content source formatter name

                if (contentFieldNames.ContainsKey(info.ContentProvider))
                {
                    if (contentFieldNames.TryGetValue(info.ContentProvider, out StringBuilder sb))
                    {
                        // A field string is appended only if the identical string is not already
                        // in the list, so a field repeated in the template appears once in its
                        // provider's list.
                        string newField = CreateFieldString(info);
                        if (!sb.ToString().Contains(newField))
                        {
                            sb.Append(newField);
                        }
                    }

                    // Pass-through parameters are collected for providers whose names start with
                    // "Custom" or "Assessment Form", for fields already marked as needing them,
                    // and for mapped fields. Unlike in the header, they accumulate for every such
                    // field, not just the first.
                    if ((info.ContentProvider.StartsWith("Custom")
                        || info.ContentProvider.StartsWith("Assessment Form")
                        || fieldsNeedingParms.Contains(info.Name)) | mapped)
                    {
                        if (passthruParms.ContainsKey(info.ContentProvider))
                        {
                            if (passthruParms.TryGetValue(info.ContentProvider, out StringBuilder pt))
                            {
                                pt.Append(FormatPassthru(info.Name, field.Name));
                            }
                        }
                        else
                        {
                            StringBuilder pt = new StringBuilder();
                            pt.Append(FormatPassthru(info.Name, field.Name));
                            passthruParms.Add(info.ContentProvider, pt);
                        }
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(
                        CreateFieldString(info)
                        );
                    contentFieldNames.Add(info.ContentProvider, sb);
                    // Same parameter rule as above, applied to a provider seen for the first time.
                    if ((info.ContentProvider.StartsWith("Custom") 
                        || info.ContentProvider.StartsWith("Assessment Form")
                        || fieldsNeedingParms.Contains(info.Name)) | mapped)
                    {
                        if (passthruParms.ContainsKey(info.ContentProvider))
                        {
                            if (passthruParms.TryGetValue(info.ContentProvider, out StringBuilder pt))
                            {
                                pt.Append(FormatPassthru(info.Name, field.Name));
                            }
                        }
                        else
                        {
                            StringBuilder pt = new StringBuilder();
                            pt.Append(FormatPassthru(info.Name, field.Name));
                            passthruParms.Add(info.ContentProvider, pt);
                        }
                    }
                }
            }

            return currentSection;
        }
        /// <summary>
        /// Builds the &lt;Field&gt; element sent to a content source. It holds the field name, any
        /// attributes the field's parameters list comma-separated in their AdditionalAttributes
        /// value, and the attribute named by _dynamicId. Only attributes with non-empty values are
        /// copied. Example: parameters with AdditionalAttributes="Col1,Col2", Col1="A" and Col2=""
        /// give &lt;Field Name="x" Col1="A" /&gt;, plus the dynamic-id attribute when it has a
        /// value.
        /// </summary>
        private string CreateFieldString(TXTextControlUtil.FieldInfo fi)
        {
            string name = fi.Name;
            XElement parms = fi.Parameters;
            XElement newField = new XElement("Field");
            newField.SetAttributeValue("Name", name);

            //expand first param to columns
            string passedAttributeNames = parms?.Attribute(ContentSourceFormatterBase.AdditionalAttributes)?.Value;
            // With no parameters or no list, the list starts empty and holds only the dynamic-id
            // name.
            List<string> adds = passedAttributeNames?.Split(',').ToList() ?? new List<string>();
            adds.Add(_dynamicId);
            // Distinct drops repeats, such as the dynamic-id name already being listed.
            adds = adds.Distinct().ToList();

            adds.ForEach(attributeName =>
            {
                string value = parms?.Attribute(attributeName)?.Value;
                if (!String.IsNullOrEmpty(value))
                {
                    newField.SetAttributeValue(attributeName, value);
                }
            });

            return newField.ToString();
        }

        /// <summary>
        /// Reads the Hyperlink elements of the template parameters. For each child with a Name
        /// attribute, it records the text to index under that name. Children without Name are
        /// skipped, and with UseFirstLine true the stored text is empty instead of the child's
        /// value.
        /// </summary>
        private void PrepareIndexRequest(ListFormattingTemplate template)
        {

            if (template.TemplateParameters == null)
            {
                return;
            }

            var t = XUtil.TryParse(template.TemplateParameters, true);

            var elements = t.Elements("Hyperlink");
            foreach (var x in elements)
            {
                if (x.HasElements)
                {
                    foreach (var be in x.Elements())
                    {
                        if (XUtil.HasAttribute(be, "Name"))
                        {
                            if (XUtil.GetAttributeValue<bool>(be, "UseFirstLine", false) == false)
                            {
                                indexRequests.Add(XUtil.GetAttributeValue(be, "Name"), be.Value);
                            }
                            else
                            {
                                indexRequests.Add(XUtil.GetAttributeValue(be, "Name"), "");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every formatter whose name matches a collected provider, asks its content source for
        /// XML and fills the fields named "&lt;formatter&gt;.&lt;...&gt;" from it. Formatters
        /// without an assembly-qualified content source name are skipped. So are empty results and
        /// XML lacking the expected root element.
        /// </summary>
        private void ProcessFieldsInTemplate(ListFormattingTemplate template, Guid uid, ITextControl textControl,
                                                        Dictionary<String, StringBuilder> contentFieldNames,
                                                        TXTextControl.HeaderFooter headerTX,
                                                        Dictionary<String, StringBuilder> passthruParms,
                                                        IEnumerable<GenericBusinessObject> subObjects = null)
        {
            FetchSpecification f = new FetchSpecification(typeof(ListDataFormatter));
            DynamicQualifier q = new DynamicQualifier();
            // A single query fetches all formatters whose Name is among the providers this
            // template uses.
            q.AppendInCondition("Name", contentFieldNames.Keys.ToArray());

            f.Qualifier = q.Qualifer;
            // given all the content providers are known to the template and loaded in memory
            // perform a query against the database to get the formatters, and from each
            // extract it's class name and send each one into the
            // dynamicly determined call to anonymous code
            foreach (ListDataFormatter definition in template.Context.GetObjects(f))
            {
                if (definition.ContentSourceAssemblyQualifiedName != null)
                {
                    StringBuilder sb;
                    // If no field list is found under the formatter's name, a placeholder list is
                    // sent so the call still has a <Fields> body.
                    contentFieldNames.TryGetValue(definition.Name, out sb);

                    if (sb == null)
                    {
                        sb = new StringBuilder();
                        sb.Append("<Field Name=NotKnown />");
                    }
                    StringBuilder sbParms = null;
                    passthruParms.TryGetValue(definition.Name, out sbParms);
                    if (sbParms == null)
                    {
                        sbParms = new StringBuilder();
                    }

                    // For AssessmentForm and PatientCase templates the assessment form Guid is
                    // added to the parameters; an empty Guid is not sent.
                    if (template.RootObjectType == "AssessmentForm" || template.RootObjectType == "PatientCase")
                    {
                        if (assessmentFormUid != Guid.Empty)
                        {
                            sbParms.Append("<AssessmentFormUid>" + assessmentFormUid.ToString() + "</AssessmentFormUid>");
                        }

                    }

                    string xml = null;
                    // Formatters whose names contain " Derived " take their XML from
                    // GetNextDerivedXML by root object type instead of calling a content source.
                    if (definition.Name.Contains(" Derived "))
                    {
                        xml = GetNextDerivedXML(definition.RootObjectType);
                    }
                    else
                    {
                        // The field list goes in wrapped as <Fields>...</Fields>, together with
                        // the uid of this run and the pass-through parameter string.
                        xml = CallContentSource(definition.ContentSourceAssemblyQualifiedName, "<Fields>" + sb.ToString() + "</Fields>", uid, data: null, passthruParms: sbParms.ToString(), subObjects: subObjects);
                    }

                    if (xml != null && xml.Length > 0)
                    {

                        // When saveFiles is set, the raw result is written out before any cleanup.
                        if (saveFiles)
                        {
                            SaveToFile(xml, definition.Name);
                        }

                        // ReplaceMarkup works on the raw result before the character references
                        // below are stripped and the text is parsed; XDocument.Parse throws on XML
                        // that is still not well formed.
                        string parsedXMLString = ReplaceMarkup(xml);
                        //Fix to remove the extended ASCII control characters which doesn't allow to load the XML Doc.
                        //Removed only those characters which cause the issue.
                        parsedXMLString = parsedXMLString.Replace("&#xC;", "");//Form feed
                        parsedXMLString = parsedXMLString.Replace("&#xE;", "");//shift out
                        parsedXMLString = parsedXMLString.Replace("&#x1E;", "");//Record Separator
                        parsedXMLString = parsedXMLString.Replace("&#x2;", "");//Start text
                        XDocument doc = XDocument.Parse(parsedXMLString);

                        XElement xRoot = null;
                        // An empty RootObjectType means the content source answers under a Default
                        // root element; otherwise the root is named after the type. A missing root
                        // skips all filling for this formatter.
                        if (definition.RootObjectType == "")
                        {
                            xRoot = doc.Element("Default");
                        }
                        else
                        {
                            xRoot = doc.Element(definition.RootObjectType);
                        }


                        if (xRoot != null)
                        {
                            //Baseline: Retrieving the max. no.of ReferralToProviders available for the given XML
                            referToNodes = xRoot.Elements("ReferToProviders");
                            // referToNodes and maxReferTo are instance state left for field
                            // processing. maxReferTo is the child count of the first
                            // ReferToProviders element, so three providers under it give 3.
                            // referToNodes is set to null when there is no such element.
                            if (referToNodes != null && referToNodes.Count() > 0)
                            {
                                //Baseline: Retrieving the maximum no.of referralToProviders are available for the patient.
                                maxReferTo = referToNodes.FirstOrDefault().Elements().Count();
                            }
                            else
                            {
                                referToNodes = null;
                            }

                            // Header runs fill only the header's fields; body runs fill the
                            // control's own fields.
                            if (processingHeader)
                            {
                                foreach (TXTextControl.TextField field in headerTX.TextFields)
                                {
                                    if (field.Name.StartsWith("[|[") || field.Name.StartsWith("[{[") || field.Name.StartsWith("Checkbox")) continue;
                                    if (!field.Name.StartsWith(definition.Name + ".")) continue;
                                    ProcessField(field, xRoot, textControl, definition.Context);
                                }
                            }
                            else
                            {
                                if (textControl.TextFields != null)
                                {
                                    // The matching fields are copied into a list first, so the
                                    // loop walks a fixed snapshot rather than the live collection
                                    // while ProcessField runs.
                                    List<TXTextControl.TextField> fields = textControl.TextFields.OfType<TXTextControl.TextField>()
                                                        .Where(field1 => field1.Name.StartsWith(definition.Name + ".")
                                                                && !field1.Name.StartsWith("[|[")
                                                                && !field1.Name.StartsWith("[{[")
                                                                && !field1.Name.StartsWith("Checkbox")
                                                                )
                                                        .ToList();
                                    if (fields != null && fields.Count() > 0)
                                    {
                                        foreach (TXTextControl.TextField field in fields)
                                        {
                                            if (field.Name.StartsWith("[|[") || field.Name.StartsWith("[{[") || field.Name.StartsWith("Checkbox")) continue;
                                            if (!field.Name.StartsWith(definition.Name + ".")) continue;
                                            ProcessField(field, xRoot, textControl, definition.Context);
                                        }
                                    }
                                }
                            }
                            // Index entries are built per formatter from the same root element the
                            // fields were filled from.
                            if (createIndex)
                            {
                                BuildIndex(textControl, xRoot, definition.Name);
                            }
                        }
                    }
                }
            }
        }

        #region parse and load content
        /// <summary>
        /// Flattens an XML fragment into plain text in sbData and a flat list of formatting runs.
        /// Text nodes are name-decoded and appended, and a newline element adds "\n". Any other
        /// element adds a MarkUp named after it, recurses into it, then sets the run's length, so a
        /// parent run is listed before the runs nested inside it. A null argument makes it return
        /// without doing anything.
        /// </summary>
        void GetTextAndMarkup(XElement root, List<MarkUp> markups, StringBuilder sbData)
        {
            if (root == null)
                return;
            if (markups == null)
                return;
            if (sbData == null)
                return;

            foreach (XNode node in root.Nodes())
            {
                XText t = node as XText;
                if (t != null)
                {
                    sbData.Append(XmlConvert.DecodeName(t.Value));

                }
                else
                {
                    XElement r = node as XElement;
                    if (r != null)
                    {
                        if (string.Compare(r.Name.LocalName, "newline", true) == 0)
                        {
                            sbData.Append("\n");
                        }
                        else
                        {
                            MarkUp m = new MarkUp();
                            // Start and Length are offsets into sbData; SetFieldText later adds
                            // them to the field's start position.
                            m.Start = sbData.Length - 1;
                            markups.Add(m);
                            m.SetCommand(r.Name.LocalName);
                            GetTextAndMarkup(r, markups, sbData);
                            m.Length = sbData.Length - m.Start - 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes a value into a field and applies its inline formatting. The value is first
        /// name-encoded, so every character not allowed in an XML name becomes an _xHHHH_ escape.
        /// UnEscapeDralanoXml then turns only newlines and the known formatting tags back into real
        /// markup, leaving all other text encoded until GetTextAndMarkup decodes it. Example: "a b"
        /// becomes "a_x0020_b" and is decoded back to "a b".
        /// </summary>
        protected void SetFieldText(ITextControl textControl, TXTextControl.TextField field, string value)
        {
            value = XmlConvert.EncodeName(value);

            //unescape markup if xml is encoded first
            value = UnEscapeDralanoXml(value);

            //remove the windows newline created by AuthorForm
            value = value.Replace("_x000D__x000A_", "\n")
                         .Replace("<newline/>", "\n");


            // The encoded CR LF pair (_x000D__x000A_) has just become a single "\n". Wrapping in
            // <data> gives text and markup one root element, and the null check below handles a
            // value that does not parse.
            XElement markupDoc = XUtil.TryParse(string.Format("<data>{0}</data>", value), true);
            //assume the text formatting markup is xml
            if (markupDoc == null)
            {
                // Text that does not parse throws only when the Debug-FormattingModels parameter
                // is on. Otherwise the field shows the text without its formatting.
                DebugSetFieldText(field, value);
                field.Text = XmlConvert.DecodeName(value);
                return;
            }

            List<MarkUp> markups = new List<MarkUp>();
            StringBuilder sbData = new StringBuilder();
            GetTextAndMarkup(markupDoc, markups, sbData);


            // The plain text is written first because the formatting runs are placed relative to
            // the field's start once its text is in place.
            field.Text = sbData.ToString();

            foreach (var markup in markups)
            {
                // Each run selects its own span. Bold, italic and strikeout are only ever switched
                // on, and underline is applied only when a style other than None was recorded.
                textControl.Selection = new TXTextControl.Selection(field.Start + markup.Start, markup.Length);
                if (markup.Bold) textControl.Selection.Bold = true;
                if (markup.Italic) textControl.Selection.Italic = true;
                if (markup.Underline != TXTextControl.FontUnderlineStyle.None) textControl.Selection.Underline = markup.Underline;
                if (markup.Strikeout) textControl.Selection.Strikeout = true;
            }

        }
        /// <summary>
        /// A missing local context throws no matter what the parameter says. When debugging is on,
        /// the message includes the field's current text and the encoded value.
        /// </summary>
        private void DebugSetFieldText(TXTextControl.TextField field, string value)
        {
            if (localContext == null) throw new Exception("Local Context is null, unable to debug");
            bool debug = ListProductParameter.GetParameterValue<bool>(localContext, "Debug-FormattingModels");

            if (debug)
                throw new Exception("Unable to parse in xml." + "\nField: " + field.Text + "\nData: " + value);
        }
        /// <summary>
        /// Restores real tags for newline and the four formatting element names in two encodings:
        /// entity-escaped (&amp;lt;name&amp;gt;) and XML-name-encoded (_x003C_name_x003E_). Any
        /// other tag stays escaped and so shows as text rather than becoming markup.
        /// </summary>
        private string UnEscapeDralanoXml(string value)
        {
            StringBuilder sb = new StringBuilder(value);
            //xml still escapted
            sb.Replace("&lt;newline/&gt;", "<newline/>");

            ReplaceEscapedXmlForElement(_bold, sb);
            ReplaceEscapedXmlForElement(_italic, sb);
            ReplaceEscapedXmlForElement(_underline, sb);
            ReplaceEscapedXmlForElement(_strikethru, sb);

            //xml created with xml-schema valid names
            sb.Replace("_x003C_newline_x002F__x003E_", "<newline/>");

            ReplaceEscapedXmlNameEncodingForElement(_bold, sb);
            ReplaceEscapedXmlNameEncodingForElement(_italic, sb);
            ReplaceEscapedXmlNameEncodingForElement(_underline, sb);
            ReplaceEscapedXmlNameEncodingForElement(_strikethru, sb);

            return sb.ToString();

        }

        /// <summary>
        /// Replaces the opening and closing entity-escaped forms of one element; a self-closing
        /// form is not matched.
        /// </summary>
        private void ReplaceEscapedXmlForElement(string elementName, StringBuilder sb)
        {
            sb.Replace(string.Format("&lt;{0}&gt;", elementName), string.Format("<{0}>", elementName));
            sb.Replace(string.Format("&lt;/{0}&gt;", elementName), string.Format("</{0}>", elementName));
        }
        /// <summary>
        /// Same for the name-encoded forms, where _x003C_, _x002F_ and _x003E_ stand for "&lt;",
        /// "/" and "&gt;".
        /// </summary>
        private void ReplaceEscapedXmlNameEncodingForElement(string elementName, StringBuilder sb)
        {
            sb.Replace(string.Format("_x003C_{0}_x003E_", elementName), string.Format("<{0}>", elementName));
            sb.Replace(string.Format("_x003C__x002F_{0}_x003E_", elementName), string.Format("</{0}>", elementName));
        }

        #endregion

        /// <summary>
        /// A field whose text still starts with "[[" counts as unfilled. In a header it is emptied.
        /// In the body it becomes "[-]" so RemoveWhitespace can delete it and its empty line. Other
        /// body fields, except those whose text starts with "[{[" or "Checkbox", lose their names
        /// unless FromVisitText is true.
        /// </summary>
        private void BlankOutEmptyFields(ITextControl textControl, TXTextControl.HeaderFooterCollection currentHeaderFooterCollection)
        {
            if (processingHeader)
            {
                foreach (TXTextControl.HeaderFooter headerFooter in currentHeaderFooterCollection)
                {
                    foreach (TXTextControl.TextField field in headerFooter.TextFields)
                    {
                        if (field.Text.StartsWith("[["))
                        {
                            field.Text = string.Empty;
                            continue;
                        }
                    }
                }
            }
            else
            {
                // Errors whose message contains "(01-0307)" are ignored, both for a single field
                // and for the loop as a whole; any other error is rethrown.
                try
                {
                    foreach (TXTextControl.TextField field in textControl.TextFields)
                    {
                        try
                        {
                            if (field.Text.StartsWith("[["))
                            {
                                field.Text = "[-]";
                                continue;
                            }
                            else if (!field.Text.StartsWith("[{[") && !field.Text.StartsWith("Checkbox"))
                            {
                                if (!FromVisitText)
                                {
                                    field.Name = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            if (!ex.Message.Contains("(01-0307)"))
                            {
                                throw ex;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Contains("(01-0307)"))
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes every field showing "[-]", then any line left holding nothing but its line
        /// break. Positions are recorded while the fields are removed and are handled from last to
        /// first, so deleting later text does not shift the earlier positions still to be handled.
        /// </summary>
        private void RemoveWhitespace(ITextControl textControl)
        {
            List<TXTextControl.TextField> removeFields = new List<TXTextControl.TextField>();

            foreach (TXTextControl.TextField field in textControl.TextFields)
            {
                if (field.Text == "[-]")
                {
                    removeFields.Add(field);
                    field.Editable = true;
                }
            }

            int[] lines = new int[removeFields.Count];
            int i = 0;
            foreach (TXTextControl.TextField field in removeFields)
            {
                lines[i] = field.Start - 1;
                textControl.TextFields.Remove(field);
                i++;
            }

            for (int x = lines.Length - 1; x >= 0; x--)
            {
                TXTextControl.Line line = textControl.Lines.GetItem(lines[x]);
                // Only a line made up of nothing but its break is deleted; lines with any other
                // text are kept.
                if (line.Length == 1 && line.Text == "\r\n")
                {
                    textControl.Select(lines[x], 1);
                    textControl.Selection.Text = "";
                }
            }
        }
        /// <summary>
        /// Looks for the whole word "yyy" in the given header or footer and replaces it with a
        /// non-editable page field that shows the total number of pages. When the marker is absent,
        /// nothing is added.
        /// </summary>
        private void ResetPageNumbers(ITextControl textControl, TXTextControl.HeaderFooter headOrFoot)
        {
            int findStart = headOrFoot.Find("yyy", 0, TXTextControl.FindOptions.WholeWord);
            if (findStart != -1)
            {
                headOrFoot.Selection.Text = "";

                TXTextControl.PageNumberField pageField = new TXTextControl.PageNumberField();
                pageField.Editable = false;
                pageField.DoubledInputPosition = true;
                pageField.ShowNumberOfPages = true;
                headOrFoot.PageNumberFields.Add(pageField);
            }
        }

        /// <summary>
        /// Returns statement XML passed through the address helper. It uses the given XML when that
        /// is non-empty, and otherwise the StatementXml of the batch detail loaded by Uid through
        /// the context. It returns null when that record is missing or holds no XML, so the helper
        /// never receives empty input.
        /// </summary>
        private string GetStatementXml(Guid statementBatchDetailUid, string statementXml, ObjectContext objectContext)
        {
            // strip Pitney-provided SOL component of address onto current address and then save back to statement to prevent double address
            if (!string.IsNullOrEmpty(statementXml))
            {
                return AddPitneyAddress(statementXml);
            }
            else
            {
                var statement = new StatementBatchDetailFactory(objectContext).FindObject(statementBatchDetailUid);

                if (statement == null || string.IsNullOrEmpty(statement.StatementXml))
                {
                    return null;
                }

                return AddPitneyAddress(statement.StatementXml);
            }
        }
    }
}
