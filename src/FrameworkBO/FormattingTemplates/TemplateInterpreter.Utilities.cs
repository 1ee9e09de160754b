/*
 * Helpers for the template interpreter that fetch content, expand nested templates into a TX Text
 * Control document and fill template fields from XML. Content is fetched either through a server
 * sync task or through an IContentSource created locally. Nested templates named in a text field
 * are rendered into a hidden temporary control of the same type, saved as RTF or internal format,
 * and loaded at the field's selection; CleanupAfterTemplateInsert then adjusts section breaks and
 * removes paired blank lines. The helpers share instance state: the statement cursor
 * (nextStatement, statementBatchDocument), currentDerivedXml, lastFieldID, the hyperlink index
 * lists and the fax flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using FrameworkBO.Util;
using FrameworkBO.Util.DataFormatters;
using cyviRix.Prm.BusinessObject.DataFormatter;
using cyviRix.Framework;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using Leadtools;
using log4net;
using Neo.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TXTextControl;
using Page = TXTextControl.Page;


namespace FrameworkBO.FormattingTemplates
{
    public partial class TemplateInterpreter
    {
        #region non formatting Utility methods

        /// <summary>
        /// Adds an RPFormattedAddress attribute to every Statement child of the root: city, state
        /// and zip joined by single spaces. For example, RPCity "Springfield", RPState "IL" and
        /// RPZip "62701" give "Springfield IL 62701". Only direct Statement children of the root
        /// are visited.
        /// </summary>
        private string AddPitneyAddress(string statementXml)
        {
            // this will create an RP Formatted Address attribute
            // which should be used instead of the normal RP address block 
            XElement rootElement = cyviRix.Framework.Xml.XUtil.TryParse(statementXml);
            List<System.Xml.Linq.XElement> StatementList = rootElement.Elements("Statement").ToList();

            // Returns null rather than the unchanged XML, so callers must treat null as "no
            // statements" and not as a document.
            if (!StatementList.Any()) // no statement
            {
                return null;
            }

            foreach (System.Xml.Linq.XElement p in StatementList)
            {
                p.SetAttributeValue("RPFormattedAddress",
                    cyviRix.Framework.Xml.XUtil.GetAttributeValue(p, "RPCity") + ' ' +
                    cyviRix.Framework.Xml.XUtil.GetAttributeValue(p, "RPState") + ' ' +
                    cyviRix.Framework.Xml.XUtil.GetAttributeValue(p, "RPZip"));
            }
            // The whole root is serialized again, so everything outside the Statement attributes
            // is returned as parsed.
            return rootElement.ToString();
        }



        /// <summary>
        /// Runs a content source by its assembly-qualified name and returns its output as a string.
        /// With a server context, the work goes to SyncTaskManagerClient.StartSyncTask and the
        /// result is cast to string. Without one, the source is created in this process, loaded
        /// against localContext and saved. subObjects reaches only the local path, and
        /// restrictedPatientItems reaches only the server path.
        /// </summary>
        private string CallContentSource(string contentSourceAQN, string fieldsDesired, Guid uid, string data,
            string passthruParms, IEnumerable<cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject.GenericBusinessObject> subObjects = null)
        {
            if (uiParameters.ServerContext != null)
            {
                // The "Server - " prefix keeps server calls apart from local calls in the
                // performance trace.
                using (new Neo.Core.PerformanceTrace("Server - " + contentSourceAQN))
                {
                    // Selects the StartSyncTask overload: userRPNOptions is passed only when it is
                    // set.
                    if (userRPNOptions == null)
                    {
                        return (string)cyviRix.Framework.Service.SyncTaskManagerClient.StartSyncTask(
                            uiParameters.ServerContext, contentSourceAQN
                            , fieldsDesired, uid, data, passthruParms, restrictedPatientItems);
                    }
                    else
                    {
                        return (string)cyviRix.Framework.Service.SyncTaskManagerClient.StartSyncTask(
                            uiParameters.ServerContext, contentSourceAQN
                            , fieldsDesired, uid, data, passthruParms, restrictedPatientItems, userRPNOptions);
                    }
                }
            }
            // within cache server
            using (new Neo.Core.PerformanceTrace(contentSourceAQN))
            {
                // Local path: the content source is created here, configured, loaded and saved
                // within one trace scope.
                IContentSource cs = Framework.Activation.TypeResolver.CreateInstance<IContentSource>(contentSourceAQN);
                cs.UseContextObjects = uiParameters.UseContextObjects;
                // RPNOptions is assigned only when set, so the content source keeps its own
                // default otherwise.
                if (userRPNOptions != null)
                {
                    cs.RPNOptions = userRPNOptions;
                }
                // Load must run before Save, because Save returns what Load gathered for
                // fieldsDesired and uid.
                cs.Load(localContext, fieldsDesired, uid, data, passthruParms, subObjects);
                return cs.Save();
            }
        }

        /// <summary>
        /// Builds element-only XML for a derived type. For "Statement" it returns the statement at
        /// nextStatement and advances the cursor, so repeated calls walk the batch and then return
        /// null. Each attribute becomes a child element and the statement's inner XML follows. For
        /// example, &lt;Statement Name="A" Total="5"&gt;&lt;Line/&gt;&lt;/Statement&gt; becomes
        /// &lt;Statement&gt;&lt;Name&gt;A&lt;/Name&gt;&lt;Total&gt;5&lt;/Total&gt;&lt;Line/&gt;&lt;/Statement&gt;.
        /// For "StatementDetail" it flattens the attributes of currentDerivedXml, without children
        /// and without a cursor. Any other type name returns null.
        /// </summary>
        private string GetNextDerivedXML(string typeName)
        {
            string result = null;
            StringBuilder buffer = new StringBuilder();
            if (typeName == "Statement")
            {
                if (statementBatchXML != null)
                {
                    // The batch is parsed only on the first call; later calls reuse the cached
                    // document.
                    if (statementBatchDocument == null)
                    {
                        statementBatchDocument = XDocument.Parse(statementBatchXML);
                    }
                    XElement[] statements = statementBatchDocument.Root.Elements("Statement").ToArray();
                    // When nextStatement is past the last statement, result stays null, and the
                    // caller reads that as the end of the batch.
                    if (statements != null && statements.Count() > nextStatement)
                    {
                        XElement statement = statements[nextStatement];
                        IEnumerable<XAttribute> attrs = statement.Attributes();

                        buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><Statement>");
                        foreach (XAttribute attr in attrs)
                        {
                            // Attribute values go through MakeValidXml before being written as
                            // element text, because the markup is built by string concatenation.
                            buffer.Append("<" + attr.Name.LocalName + ">" + MakeValidXml(attr.Value) + "</" + attr.Name.LocalName + ">");
                        }
                        buffer.Append(cyviRix.Framework.Xml.XUtil.InnerXml(statement));
                        buffer.Append("</Statement>");

                        result = buffer.ToString();
                        // The cursor advances only when a statement was produced, so a null result
                        // leaves it unchanged.
                        nextStatement++;
                    }
                }
            }
            else if (typeName == "StatementDetail")
            {
                buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><StatementDetail>");
                // currentDerivedXml is set by InsertTemplateUsingDerivedXml before it prepares the
                // template body, so this branch reads the element being rendered at that moment.
                foreach (XAttribute attr in currentDerivedXml.Attributes())
                {
                    buffer.Append("<" + attr.Name + ">" + MakeValidXml(attr.Value) + "</" + attr.Name + ">");
                }
                buffer.Append("</StatementDetail>");
                result = buffer.ToString();
            }
            return result;
        }


        /// <summary>
        /// Replaces a template-reference field with the rendered output of a referenced template,
        /// once per child object. The field name carries the template uid, navigation parameters
        /// and an optional user-setting marker. For each matching data formatter, a content source
        /// navigates from containerUid to child uids. Each child is interpreted by a fresh
        /// TemplateInterpreter into a hidden temporary control, and the result is loaded as RTF at
        /// the current selection. Names starting with "Generate Assessment Forms " go to a separate
        /// handler.
        /// </summary>
        private void InsertTemplate(ITextControl textControl, TextField insertAtField, ListFormattingTemplate container, Guid containerUid)
        {
            if (insertAtField.Name.StartsWith("Generate Assessment Forms "))
            {
                InsertAssessmentFormTemplates(textControl, insertAtField, container, containerUid);
                return;
            }
            ListFormattingTemplateFactory factory = new ListFormattingTemplateFactory(container.Context);
            Guid templateUid = IsolateGuid(insertAtField.Name);
            string templateParameters = IsolateParameters(insertAtField.Name);
            bool userSettingTemplate = IsUserSetting(insertAtField.Name);

            ListFormattingTemplate refTemplate;
            Neo.Core.IEntityObjectList<ListDataFormatter> dataFormatters;
            if (userSettingTemplate)
            {
                // With a user setting, the template is chosen later for each child visit, so only
                // Visit formatters are used here.
                refTemplate = null;
                dataFormatters = new ListDataFormatterFactory(container.Context).Find("RootObjectType = {0}", "Visit");

            }
            else
            {
                refTemplate = factory.FindObject(templateUid);
                // For AssessmentForm and PatientCase templates, the template's stored parameters
                // replace the ones parsed from the field name.
                if (refTemplate.RootObjectType == "AssessmentForm" || refTemplate.RootObjectType == "PatientCase")
                {
                    templateParameters = refTemplate.TemplateParameters;
                }
                dataFormatters = new ListDataFormatterFactory(container.Context).Find("RootObjectType = {0}", refTemplate.RootObjectType);
            }
            bool useIndex = false;
            if (createIndex && indexRequests.ContainsKey(insertAtField.Text))
            {
                useIndex = true;
            }

            // Clears the placeholder so that only the inserted content remains in place of the
            // field.
            insertAtField.Text = "";
            insertAtField.Name = "";

            if (dataFormatters.Count > 0)
            {
                foreach (ListDataFormatter formatter in dataFormatters)
                {
                    // Formatters with a null or empty query filter name are skipped entirely.
                    if (formatter.QueryFilterAssemblyQualifiedName != null && formatter.QueryFilterAssemblyQualifiedName.Length >= 1)
                    {
                        IContentSource cs = Framework.Activation.TypeResolver.CreateInstance<IContentSource>(formatter.ContentSourceAssemblyQualifiedName);
                        if (cs != null)
                        {
                            List<Guid> uids;
                            if (embeddedParms != null && embeddedParms.Length > 0)
                            {
                                // embeddedParms replace the template parameters only when they
                                // contain this formatter's uid as an uppercase string; otherwise
                                // the field's own parameters are used.
                                if (embeddedParms.Contains(formatter.DataFormatterUid.ToString().ToUpper()))
                                {
                                    uids = cs.Navigate(container.Context, container.RootObjectType, containerUid, embeddedParms, RestrictedPatientItems);
                                }
                                else
                                {
                                    uids = cs.Navigate(container.Context, container.RootObjectType, containerUid, templateParameters, RestrictedPatientItems);
                                }
                            }
                            else
                            {
                                uids = cs.Navigate(container.Context, container.RootObjectType, containerUid, templateParameters, RestrictedPatientItems);
                            }
                            // Calls from OPS reverse the order of Visit children.
                            if (calledFromOPS && formatter.RootObjectType == "Visit")
                            {
                                uids.Reverse();
                            }
                            // The flag only ever becomes true here: once any content source
                            // reports restricted items, it stays set.
                            if (cs.AnyItemsRestricted)
                            {
                                anyItemsRestricted = true;
                            }

                            // Selecting the field's range makes the first child's RTF replace the
                            // field.
                            textControl.Select(insertAtField.Start, insertAtField.Length);

                            if (uids != null && uids.Count > 0)
                            {
                                // pageCountBefore - 1 is passed to the cleanup, which tests Pages
                                // > pageCountBefore + 1. So with 3 pages before, the section-break
                                // pass runs as soon as the document has more than 3 pages.
                                int pageCountBefore = textControl.Pages;
                                int startAt = insertAtField.Start;
                                int origCount = 1;
                                // stopAt marks where this insertion's hyperlink entries begin, so
                                // the reversal below touches only entries added here.
                                int stopAt = hyperlinkText.Count;
                                foreach (Guid childTemplateUid in uids)
                                {
                                    // A new interpreter per child keeps that child's cursors and
                                    // field counters apart from this one; only uiParameters and
                                    // the restricted-item list are shared.
                                    TemplateInterpreter ti = new TemplateInterpreter(uiParameters);
                                    ti.RestrictedPatientItems = RestrictedPatientItems;
                                    string source = null;
                                    // The temporary control has the same runtime type as the
                                    // target so the saved RTF matches, and it is disposed after
                                    // each child.
                                    using (ITextControl tempTX = (ITextControl)Activator.CreateInstance(textControl.GetType()))
                                    {
                                        tempTX.Create();
                                        // Only non-server controls take size and view mode, which
                                        // are copied so the hidden rendering lays out like the
                                        // visible one.
                                        if (!(tempTX is TXTextControl.ServerTextControl))
                                        {
                                            tempTX.Size = textControl.Size;
                                            tempTX.ViewMode = textControl.ViewMode;
                                            tempTX.Visible = false;
                                        }
                                        if (userSettingTemplate)
                                        {
                                            // With a user setting, the child uid is used as a
                                            // visit uid to choose that visit's template.
                                            refTemplate = LocateTemplateFromUserSetting(templateUid, container.Context, childTemplateUid);
                                        }
                                        ti.Interpret(refTemplate, childTemplateUid, tempTX, true, localContext, null, null);
                                        tempTX.Save(out source, StringStreamType.RichTextFormat);
                                        textControl.Selection.Load(source, StringStreamType.RichTextFormat);
                                        if (useIndex)
                                        {
                                            // Looks for the first line that still has more than
                                            // one character after trailing whitespace is trimmed;
                                            // that line's text becomes the hyperlink caption.
                                            int index = 0;
                                            for (; index < tempTX.Lines.Count; index++)
                                            {
                                                if (tempTX.Lines[index] != null && tempTX.Lines[index].Text != null &&
                                                    tempTX.Lines[index].Text.TrimEnd().Length > 1)
                                                {
                                                    break;
                                                }
                                            }
                                            string firstLine = tempTX.Lines[index].Text;
                                            targetFieldIds.Add(insertAtField.ID);
                                            hyperlinkText.Add(firstLine);
                                            // The target id combines the current millisecond with
                                            // linksOffset and becomes the field's name, which the
                                            // link then refers to.
                                            string targetId = DateTime.Now.Millisecond.ToString() + linksOffset.ToString();
                                            insertAtField.Name = targetId;
                                            targetText.Add(targetId);
                                            // Each location is the number of earlier links plus
                                            // the total length of their captions. For example, the
                                            // first link gets 0+0=0; with the caption "Visit A"
                                            // (7), the next gets 1+7=8.
                                            linkLocation.Add(linksOffset + linksLength);

                                            linksOffset++; linksLength += firstLine.Length;
                                            origCount++;
                                        }
                                        // Moves the selection to one character after the field so
                                        // the next child lands after the previous one.
                                        textControl.Select(insertAtField.Start + insertAtField.Length, 1);
                                    }
                                }

                                // For Visit formatters with index links, the captions added in
                                // this call are reversed, and their locations are rebuilt from the
                                // first one by adding each previous caption's length. For example,
                                // a start of 10 with captions "CDE","AB" gives 10 and 13.
                                if (useIndex && formatter.RootObjectType == "Visit" && hyperlinkText.Count > stopAt)
                                {
                                    int offsetToFirstHyperlink = stopAt;//reverse all the links after this one
                                    hyperlinkText.Reverse(offsetToFirstHyperlink, (hyperlinkText.Count - offsetToFirstHyperlink));
                                    int prev = linkLocation[offsetToFirstHyperlink];
                                    for (int j = offsetToFirstHyperlink + 1; j < hyperlinkText.Count; j++)
                                    {
                                        prev += hyperlinkText[j - 1].Length;
                                        linkLocation[j] = prev;
                                    }
                                }
                                // startAt 0 makes the cleanup scan the whole document, not only
                                // the inserted range.
                                CleanupAfterTemplateInsert(textControl, pageCountBefore - 1, 0);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Tidies the document after an insertion. If the page count exceeds pageCountBefore + 1,
        /// every section starting after startAt is set to begin at a new line. Next it finds the
        /// smallest left text edge among lines at or after startAt. Pairs of consecutive
        /// one-character lines at that edge count as blank lines, and two characters are removed
        /// for each pair.
        /// </summary>
        private void CleanupAfterTemplateInsert(ITextControl textControl, int pageCountBefore, int startAt)
        {
            if (textControl.Pages > pageCountBefore + 1)
            {
                // Reset then MoveNext places the enumerator on the first section, and the loop
                // then visits exactly Count sections.
                SectionCollection.SectionEnumerator sections = textControl.Sections.GetEnumerator();
                int count = textControl.Sections.Count;
                sections.Reset();
                sections.MoveNext();
                for (int i = 0; i < count; i++)
                {
                    Section s = (Section)sections.Current;
                    if (s.Start > startAt)
                    {
                        s.Format.BreakKind = SectionBreakKind.BeginAtNewLine;
                    }
                    sections.MoveNext();
                }
            }

            LineCollection.LineEnumerator lines = textControl.Lines.GetEnumerator();
            // minX becomes the leftmost text position among the lines in range; only lines
            // starting there can count as blank.
            int minX = Int32.MaxValue;
            while (lines.MoveNext())
            {
                Line l = (Line)lines.Current;
                if (l.Start >= startAt)
                {
                    if (l.TextBounds.X < minX)
                    {
                        minX = l.TextBounds.X;
                    }
                }
            }

            // The same enumerator is rewound for the second pass over the lines.
            lines.Reset();
            List<int> empty = new List<int>();
            while (lines.MoveNext())
            {
                Line l = (Line)lines.Current;
                if (l.Start >= startAt)
                {

                    if (l.TextBounds.X == minX && l.Length == 1)
                    {
                        // When two blank lines follow each other, the position before them is
                        // recorded and the second line is skipped, so a run of blanks is removed
                        // in pairs. The last line has no line after it to pair with.
                        if (l.Number < textControl.Lines.Count && textControl.Lines[l.Number + 1].TextBounds.X == minX && textControl.Lines[l.Number + 1].Length == 1)
                        {
                            // Inserting at index 0 keeps positions in descending order, so
                            // deleting later text first leaves earlier recorded positions valid.
                            empty.Insert(0, l.Start - 1);
                            // Consumes the second line of the pair so it cannot start another
                            // pair.
                            if (!lines.MoveNext())
                            {
                                break;
                            }
                        }
                    }
                }
            }
            foreach (int position in empty)
            {
                // Each recorded position starts one character before the first blank line, and two
                // characters are cleared from there.
                textControl.Select(position, 2);
                textControl.Clear();
            }
        }


        /// <summary>
        /// Renders one template against one derived XML element and loads the result at
        /// textControl's selection. The template body is prepared into a temporary control, and its
        /// fields are processed only if preparation gathered any field data. If the rendering has a
        /// table, only row 1 of the first table is copied; otherwise the whole temporary document
        /// is copied.
        /// </summary>
        private void InsertTemplateUsingDerivedXml(ITextControl textControl, TextField insertAtField, Guid templateUid, XElement derivedXml)
        {
            byte[] bytes = null;
            Dictionary<string, StringBuilder> fieldData = new Dictionary<string, StringBuilder>();
            Dictionary<string, StringBuilder> rawData = new Dictionary<string, StringBuilder>();

            ListFormattingTemplateFactory factory = new ListFormattingTemplateFactory(localContext);
            ListFormattingTemplate template = factory.FindObject(templateUid);

            using (ITextControl tempTX = (ITextControl)Activator.CreateInstance(textControl.GetType()))
            {
                tempTX.Create();
                // Must be set before PrepareBodySection so that field resolution during
                // preparation sees this element.
                currentDerivedXml = derivedXml;

                PrepareBodySection(template, templateUid, tempTX, fieldData, rawData);

                if (fieldData.Count > 0)
                {
                    ProcessFieldsInTemplate(template, Guid.Empty, tempTX, fieldData, null, rawData, null);
                }

                TableRow headerRow = null;
                TableBaseCollection.TableEnumerator tEnumerator = tempTX.Tables.GetEnumerator();
                // Only the first table is examined; the loop exits after it.
                while (tEnumerator.MoveNext())
                {
                    Table t = (Table)tEnumerator.Current;
                    headerRow = t.Rows.GetItem(1);
                    break;
                }
                if (headerRow != null)
                {
                    // Selecting the row lets Selection.Save serialize just that row.
                    headerRow.Select();
                    tempTX.Selection.Save(out bytes, BinaryStreamType.InternalFormat);
                }
                else
                {
                    tempTX.Save(out bytes, BinaryStreamType.InternalFormat);
                }
                // Loads the bytes in place of the current selection.
                textControl.Selection.Load(bytes, BinaryStreamType.InternalFormat);
                // Collapsing the selection leaves the insertion point after the loaded content for
                // the next call.
                textControl.Selection.Length = 0;
            }
        }


        #endregion non formatting Utility methods

        #region template formatting utility methods
        /// <summary>
        /// Extracts the uid following Guid=" in a field name; the six skipped characters are Guid=
        /// plus the opening quote. For example, Guid="0d3c…" reads up to the closing quote. Returns
        /// Guid.Empty when no Guid= appears; text that is not a valid Guid makes the Guid
        /// constructor throw.
        /// </summary>
        private Guid IsolateGuid(string nameString)
        {
            if (nameString.Contains("Guid="))
            {
                int start = nameString.IndexOf("Guid=");
                int end = nameString.IndexOf('"', start + 6);
                Guid g = new Guid(nameString.Substring(start + 6, end - (start + 6)));
                return g;
            }
            return Guid.Empty;
        }


        /// <summary>
        /// The test is a case-sensitive prefix match on the field name.
        /// </summary>
        private bool IsUserSetting(string nameString)
        {
            bool result = nameString.StartsWith("Use UserSetting");
            return result;
        }


        /// <summary>
        /// Chooses the template for a visit from a user setting's clinical-note-type map, using the
        /// "embedded" entry. Returns null when either the setting or the visit cannot be found.
        /// </summary>
        private ListFormattingTemplate LocateTemplateFromUserSetting(Guid userSettingUid, ObjectContext context, Guid visitUid)
        {
            ListFormattingTemplate result = null;
            ListUserSetting userSetting = new ListUserSettingFactory(context).FindObject(userSettingUid);
            Visit visit = context.GetLocalObject(typeof(Visit), visitUid) as Visit;
            if (userSetting != null && visit != null)
            {
                Guid templateUid = GetTemplateForThisVisit(visit.ClinicalNoteTypeUid, userSetting.ClinicalNoteTypes);
                // GetTemplateForThisVisit passes Guid.Empty as its final fallback, so this check
                // catches a map with no match and uses the system default RPN template.
                if (templateUid == Guid.Empty)
                {
                    templateUid = SystemGuid.DefaultRPNTemplate;
                }
                result = new ListFormattingTemplateFactory(context).FindObject(templateUid);
            }
            return result;
        }


        /// <summary>
        /// Fixes the setting name to "embedded" and the default to Guid.Empty, leaving the fallback
        /// choice to the caller.
        /// </summary>
        private Guid GetTemplateForThisVisit(Guid visitType, UidList settings)
        {
            return GetTemplateForVisitType(settings, visitType, "embedded", Guid.Empty);
        }


        /// <summary>
        /// Resolves a template uid in three steps. First, the Uid attribute of the child element
        /// named settingName under the entry for visitType. If that is empty or missing, the same
        /// element under the entry keyed by Guid.Empty. If that also fails, defaultTemplateUid. An
        /// entry whose Uid is Guid.Empty falls through as if it were missing.
        /// </summary>
        public static Guid GetTemplateForVisitType(UidList settings, Guid visitType, string settingName, Guid defaultTemplateUid)
        {
            Guid result = Guid.Empty;
            UidList.item item = settings.GetItem(visitType);
            if (item != null)
            {
                XmlElement setting = item.Element?.SelectSingleNode(settingName) as XmlElement;
                if (setting != null)
                {
                    result = XmlUtil.GetAttributeValue<Guid>(setting, "Uid");
                }
            }
            if (result == Guid.Empty)
            {
                // The entry keyed by Guid.Empty acts as the default for visit types without their
                // own entry.
                item = settings.GetItem(Guid.Empty);
                XmlElement defaultSetting = item?.Element?.SelectSingleNode(settingName) as XmlElement;
                if (defaultSetting != null)
                {
                    result = XmlUtil.GetAttributeValue<Guid>(defaultSetting, "Uid");
                }
            }
            if (result == Guid.Empty)
            {
                result = defaultTemplateUid;
            }
            return result;
        }


        /// <summary>
        /// Returns the text between naviString and the next " /&gt;" in the field name, or an empty
        /// string when naviString is absent. If " /&gt;" does not follow, end is -1 and Substring
        /// throws.
        /// </summary>
        private string IsolateParameters(string nameString)
        {
            if (nameString.Contains(naviString))
            {
                int start = nameString.IndexOf(naviString);
                start += naviString.Length;
                int end = nameString.IndexOf(" />", start);
                return nameString.Substring(start, end - start);
            }
            return "";
        }
        #endregion template formatting utility methods

        #region output formatting utility methods

        /// <summary>
        /// Appends one line of the form " Name was documented by Person  on date at time" ending in
        /// CRLF. The " by " part appears only when a last-modifier uid is set. If that person is
        /// not found, " by " is still written, leaving an empty name. The space appended after the
        /// name, followed by " on ", produces a double space.
        /// </summary>
        private void FormatAssessmentFormDefault(StringBuilder buffer, VisitAssessmentForm visitForm)
        {
            buffer.Append(" " + visitForm.Name);
            buffer.Append(" was documented");
            if (visitForm.LastModifiedByUid != Guid.Empty)
            {
                buffer.Append(" by ");
                Person p = new PersonFactory(visitForm.Context).FindObject(visitForm.LastModifiedByUid);
                if (p != null)
                {
                    buffer.Append(p.FullNameFormal);
                }
                buffer.Append(" ");
            }
            buffer.Append(" on ");
            buffer.Append(visitForm.LastModifiedDate.ToShortDateString());
            buffer.Append(" at ");
            buffer.Append(visitForm.LastModifiedDate.ToShortTimeString());
            buffer.Append("\r\n");
        }


        #endregion output formatting utility methods

        #region fax utility methods


        /// <summary>
        /// Adds a footer made of an optional logo, a right-aligned "Generated on" date and, for
        /// "Bottom…" locations, a page number aligned by the location's suffix. pageNumberStyle
        /// must contain "xxx" in that case: the text before it, a page number field, then the text
        /// after it. For example, "Page xxx of doc" gives "Page ", the number, " of doc".
        /// </summary>
        private TXTextControl.HeaderFooter AddFooter(HeaderFooterCollection currentHeaderFooterCollection, string pageNumberLocation, string pageNumberStyle)
        {
            // The footer content is placed in the Footer slot. A logo load failure is
            // only logged, and the rest of the footer is still built.
            currentHeaderFooterCollection.Add(HeaderFooterType.Footer);
            TXTextControl.HeaderFooter footer = currentHeaderFooterCollection.GetItem(HeaderFooterType.Footer);
            footer.Selection = new Selection();
            if (!excludeLogo)
            {
                try
                {
                    using (System.IO.Stream s = cyviRix.Framework.Util.ResourceLoader.GetProductResource("WatermarkLogo.png"))
                    {
                        string logo = StreamLogoImageToRTFString(s);
                        footer.Selection.Load(logo, StringStreamType.RichTextFormat);
                    }
                }
                catch (System.Exception ex)
                {
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        "ServerTemplateInterpreter Failed Inserting Footer--Details: " + ex.Message + " At: " +
                        DateTime.Now.ToString("HH.mm.ss fffff"));
                }
            }
            // Each later step sets a new Selection from the length of the text just written, so
            // the pieces follow one another in order.
            footer.Selection.Text = "\n";
            footer.Selection = new Selection(footer.Selection.Text.Length, 1);
            footer.Selection.ParagraphFormat.Alignment = HorizontalAlignment.Right;
            footer.Selection.Text = "Generated on " + DateTime.Now.ToShortDateString() + "\n";
            if (pageNumberLocation.StartsWith("Bottom"))
            {
                footer.Selection = new Selection(footer.Selection.Text.Length, 1);
                if (pageNumberLocation.EndsWith("Left"))
                {
                    footer.Selection.ParagraphFormat.Alignment = HorizontalAlignment.Left;
                }
                else if (pageNumberLocation.EndsWith("Center"))
                {
                    footer.Selection.ParagraphFormat.Alignment = HorizontalAlignment.Center;
                }
                else if (pageNumberLocation.EndsWith("Right"))
                {
                    footer.Selection.ParagraphFormat.Alignment = HorizontalAlignment.Right;
                }
                footer.Selection.Text = pageNumberStyle.Substring(0, pageNumberStyle.IndexOf("xxx"));
                // The page number field goes between the text before and after "xxx".
                footer.PageNumberFields.Add(new PageNumberField(1, NumberFormat.Unicoded));
                footer.Selection = new Selection(footer.Selection.Text.Length, 1);
                footer.Selection.Text = pageNumberStyle.Substring(pageNumberStyle.IndexOf("xxx") + 3) + "\n";
            }
            return footer;
        }

        #endregion output formatting utility methods

        #region complicated field processing formatting utility methods

        /// <summary>
        /// Fills one template field from the root XML. The field receives the next sequential ID.
        /// Its name's last dotted segment, with spaces changed to underscores, picks child elements
        /// of rootObject. Several matches are narrowed by filter uid or xpath. A single or narrowed
        /// match is dispatched by layout or Type to the matching insert helper. Otherwise derived
        /// tables, ReferTo fields, fax flags and default text are handled.
        /// </summary>
        private void ProcessField(TextField field, XElement rootObject, ITextControl textControl, ObjectContext context)
        {
            string alternateValue;
            try
            {
                // lastFieldID advances only when the ID was assigned; on failure the field shows
                // an error text and processing stops.
                field.ID = lastFieldID;
            }
            catch (Exception ex)
            {
                field.Text = "Internal error prevented populating this field";
                cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger, "TemplateInterpreter:  Error setting field ID on field: " + field.Text + ex.Message);
                return;
            }
            lastFieldID++;

            TXTextControlUtil.FieldInfo fieldInfo = new TXTextControlUtil.FieldInfo(field);

            string fieldName = fieldInfo.Name;
            if (string.IsNullOrEmpty(fieldName))
            {
                return;
            }
            // For example, "Visit.Chief Complaint" becomes "Chief_Complaint".
            string[] namePieces = fieldName.Split('.');
            fieldName = namePieces[namePieces.Length - 1];
            fieldName = fieldName.Replace(" ", "_");
            List<XElement> nodeList1 = rootObject.Elements(fieldName).ToList();
            if (field.Name.Contains(_dynamicId + "=\""))
            {
                // Skips the attribute name plus the two characters =" to reach the value, then
                // keeps only elements whose _dynamicId attribute equals it.
                int start = field.Name.IndexOf(_dynamicId + "=\"", StringComparison.Ordinal) + _dynamicId.Length + 2;
                int end = field.Name.IndexOf("\"", start, StringComparison.Ordinal);
                alternateValue = field.Name.Substring(start, end - start);
                nodeList1 = nodeList1.Where(e => e.Attribute(_dynamicId)?.Value == alternateValue).ToList();
            }
            System.Xml.Linq.XElement restriction = null;
            if (nodeList1.Count > 1)
            {
                if (fieldName.EndsWith("FilteredMedicationHistory"))
                {
                    Guid FilterUid1 = System.Guid.Empty;
                    // A filter uid is read only when the ListTable parameter is "EditListFilter";
                    // otherwise matching is skipped.
                    if (XUtil.GetAttributeValue(fieldInfo.Parameters, "ListTable") == "EditListFilter")
                    {
                        FilterUid1 = XUtil.GetAttributeValue<Guid>(fieldInfo.Parameters, "Guid");
                    }
                    if (FilterUid1 != Guid.Empty)
                        foreach (System.Xml.Linq.XElement e in nodeList1)
                        {
                            if (XUtil.HasAttribute(e, "ForFilterUid"))
                            {
                                Guid FilterUid2 = XUtil.GetAttributeValue<Guid>(e, "ForFilterUid");
                                if (FilterUid1 == FilterUid2)
                                {
                                    restriction = e;
                                    break;
                                }
                            }
                        }
                }
                else
                {
                    // Other repeated elements are matched by comparing the field's xpath parameter
                    // with each element's Xpath attribute.
                    string alternateValue1 = XUtil.GetAttributeValue(fieldInfo.Parameters, "xpath");
                    //if any pop med lists were found match xpath with the one in the field info
                    if (alternateValue1.Length > 0)
                    {
                        foreach (System.Xml.Linq.XElement n in nodeList1)
                        {
                            if (XUtil.HasAttribute(n, "Xpath") && alternateValue1 == XUtil.GetAttributeValue(n, "Xpath"))
                            {
                                restriction = n;
                                break;
                            }
                        }
                    }
                }
            }
            if (nodeList1.Count == 1 || restriction != null)
            {
                XElement useThisOne;
                if (restriction != null)
                {
                    useThisOne = restriction;
                }
                else
                {
                    useThisOne = nodeList1.FirstOrDefault();
                }
                if (useThisOne != null)
                {
                    if (field.Name.Contains("DataField=\""))
                    {
                        // 11 is the length of DataField=" , so start points at the value.
                        int start = field.Name.IndexOf("DataField=\"") + 11;
                        int end = field.Name.IndexOf("\"", start);
                        // Descends to the named child only when it exists, otherwise keeps the
                        // matched element.
                        if (useThisOne.HasElements)
                        {
                            string dataField = field.Name.Substring(start, end - start);
                            XElement tempElement = useThisOne.Element(dataField);
                            if (tempElement != null)
                            {
                                useThisOne = tempElement;
                            }
                        }
                    }
                    // Type is read after the possible descent, so it describes the element
                    // actually inserted.
                    XAttribute elementHasType = useThisOne.Attribute("Type");
                    // Checks run in this order: Table layout, List layout, then the Type values;
                    // the first match wins and InsertField is the last resort.
                    if (field.Name.Contains("Layout=\"Table\"") && useThisOne.HasElements)
                    {
                        // One Table child goes to InsertTable and several to InsertTables. With
                        // none, InsertCollection is called, with a flag for whether Type is
                        // "Collection".
                        XElement[] tables = useThisOne.Elements("Table").ToArray();
                        if (tables != null && tables.Length == 1)
                        {
                            InsertTable(textControl, tables[0], field);
                        }
                        else if (tables != null && tables.Length > 1)
                        {
                            InsertTables(textControl, tables, field);
                        }
                        else
                        {
                            InsertCollection(textControl, useThisOne, field, (elementHasType != null && elementHasType.Value == "Collection"));
                        }
                    }
                    else if (field.Name.Contains("Layout=\"List\"") && useThisOne.HasElements)
                    {
                        InsertList(useThisOne, textControl, field);
                    }
                    else if (elementHasType != null && elementHasType.Value == "CaseModuleStructure" && useThisOne.HasElements)
                    {
                        InsertCaseModules(useThisOne, field, textControl);
                    }
                    else if (elementHasType != null && elementHasType.Value == "NamedList" && useThisOne.HasElements)
                    {
                        InsertNamedList(textControl, useThisOne, field);
                    }
                    else if (elementHasType != null && elementHasType.Value == "rtftextlist")
                    {
                        InsertRtfTextList(textControl, useThisOne, field);
                    }
                    else
                    {
                        InsertField(useThisOne, field, textControl);
                    }
                }
                else
                {
                    InsertDefault(field, textControl);
                }
            }
            else if (field.Name.Contains("Layout=\"DerivedTable\""))
            {
                string derivedAttributeName = IsolateFieldValue(field.Name, "DerivedAttributeTypeName");
                ProcessDerivedTableNodes(rootObject, field, textControl, derivedAttributeName);
            }
            else if (fieldName.StartsWith("ReferTo") && !ignoreReferTo && referToNodes != null)
            {
                // Clamps a negative referToCount to zero.
                if (referToCount < 0)
                {
                    referToCount = 0;
                }
                XElement referTo = null;
                // Only the first ReferTo node is searched, for the child whose ReferToGuid equals
                // receipientProviderUid.
                XElement repeatableReferTo = referToNodes.FirstOrDefault();
                if (repeatableReferTo != null && repeatableReferTo.HasElements)
                {
                    foreach (XElement s in repeatableReferTo.Elements())
                    {
                        Guid g = XUtil.GetAttributeValue<Guid>(s, "ReferToGuid");
                        if (g == receipientProviderUid)
                        {
                            referTo = s;
                            break;
                        }
                    }
                }
                XElement field2 = null;
                if (referTo != null)
                {
                    field2 = referTo.Elements(fieldName).FirstOrDefault();
                }
                if (field2 != null)
                {
                    InsertField(field2, field, textControl);
                }
                else
                {
                    InsertDefault(field, textControl);
                }
            }
            else
            {
                // Fax routing fields only set their flag and still receive default text.
                if (faxFieldNames.Contains(fieldName))
                {
                    if (fieldName.Equals("FaxToReferringProvider"))
                    {
                        faxToReferringProvider = true;
                    }
                    else if (fieldName.Equals("FaxToReferralProvider"))
                    {
                        faxToReferralProvider = true;
                    }
                    else if (fieldName.Equals("FaxToPatient"))
                    {
                        faxToPatient = true;
                    }
                    else if (fieldName.Equals("FaxToPrimaryCareProvider"))
                    {
                        faxToPrimaryCareProvider = true;
                    }
                }
                InsertDefault(field, textControl);
            }
        }


        /// <summary>
        /// Renders each element named by the DerivedDataNode parameter through a template chosen
        /// from its typeAttributeName value, falling back to DefaultTemplateGuid. Nothing happens
        /// unless both parameters are present. All elements are rendered into one shared temporary
        /// control, which is then appended to textControl in internal format with duplicate named
        /// objects kept.
        /// </summary>
        private void ProcessDerivedTableNodes(XElement rootObject, TextField field, ITextControl textControl, string typeAttributeName)
        {
            TXTextControlUtil.FieldInfo fieldInfo = new TXTextControlUtil.FieldInfo(field);
            string nodeName = XUtil.GetAttributeValue(fieldInfo.Parameters, "DerivedDataNode");
            Guid defaultTemplate = XUtil.GetAttributeValue<Guid>(fieldInfo.Parameters, "DefaultTemplateGuid");

            if (!string.IsNullOrEmpty(nodeName) && defaultTemplate != Guid.Empty)
            {
                IEnumerable<XElement> data = rootObject.Elements(nodeName);

                Dictionary<string, Guid> typeMapping = PrepareTypeMapping(fieldInfo.Parameters, defaultTemplate);
                // -1 is a sentinel meaning "no element seen yet"; the page count and start are
                // captured only on the first element.
                int pageCountBefore = -1;
                int startAt = 0;
                using (ITextControl tempTX = (ITextControl)Activator.CreateInstance(textControl.GetType()))
                {
                    tempTX.Create();
                    foreach (XElement derivedXml in data)
                    {
                        if (pageCountBefore == -1)
                        {
                            pageCountBefore = textControl.Pages;
                            // The cleanup scan starts two characters before the field.
                            startAt = field.Start - 2;
                        }
                        string attributeValue = XUtil.GetAttributeValue(derivedXml, typeAttributeName);
                        if (typeMapping.ContainsKey(attributeValue))
                        {
                            InsertTemplateUsingDerivedXml(tempTX, field, typeMapping[attributeValue], derivedXml);
                        }
                        else // use the default
                        {
                            InsertTemplateUsingDerivedXml(tempTX, field, defaultTemplate, derivedXml);
                        }
                    }
                    byte[] bytes;
                    tempTX.Save(out bytes, BinaryStreamType.InternalFormat);
                    textControl.Append(bytes, BinaryStreamType.InternalFormat, AppendSettings.DuplicateNamedObjects);
                    // Selects one character past the field plus the appended text length.
                    textControl.Select(field.Start + tempTX.Text.Length, 1);
                }
                // With no elements, the cleanup is skipped, though the empty temporary document is
                // still appended.
                if (pageCountBefore != -1)
                {
                    CleanupAfterTemplateInsert(textControl, pageCountBefore, startAt);
                }
            }
        }


        #endregion complicated field processing formatting utility methods
    }
}
