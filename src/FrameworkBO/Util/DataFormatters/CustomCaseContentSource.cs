/*
 * Turns the XML module data stored for one patient case into output XML: it finds the case, its
 * module data for one form layout, and that layout. LoadData runs first in either Load overload.
 * It reads the form layout uid from the field parameters and fills the shared patientCase,
 * patientCaseModuleDataList and formLayout fields. Only when it succeeds does FormatElements write
 * anything. FormatElements writes who documented each entry and when. It then hands the first
 * entry that has module data to FormatCustomFields. That method writes a table with one row per
 * Row element, followed by one element per control in the first data element. Navigate is
 * separate: it maps a patient or a visit to case uids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Neo.Core;

using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util.ChartAccess;
using Neo.Framework;

namespace FrameworkBO.Util.DataFormatters
{
    class CustomCaseContentSource : ContentSourceBase
    {
        #region Field names
        /// <summary>
        /// Members are written through ToString as element names, so renaming one changes the names
        /// in the output XML.
        /// </summary>
        public enum FieldNames
        {
            DocumentedByNames, DocumentationDate, CaseModuleDetail, Header, Column, Row
        }
        #endregion

        #region Private members

        private string requestedFields;
        private string fieldParameters;
        private PatientCase patientCase;
        private IEntityObjectList<PatientCaseModuleData> patientCaseModuleDataList;
        /// <summary>
        /// May stay null when the layout is not in the local context; FormatCustomFields reads only
        /// its Name, through a null-conditional access.
        /// </summary>
        private ListFormLayout formLayout;
        /// <summary>
        /// Stays Guid.Empty until ParseCaseFormUid finds a value, and is only ever overwritten, so
        /// a reused instance keeps the last parsed uid when later parameters carry none.
        /// </summary>
        private Guid caseFormUid = Guid.Empty;

        #endregion

        #region ContentSourceBase Implementation

        /// <summary>
        /// Writes into a writer the caller already has open, with no wrapper element; the
        /// objectContext field takes only the first context ever passed.
        /// </summary>
        override public void Load(XmlTextWriter inWriter, string prefix, ObjectContext objectContext, string fieldsRequestedDocument, Guid inVisitUid, string data, string inFieldParameters)
        {
            if (this.objectContext == null)
            {
                this.objectContext = objectContext;
            }
            
            this.writer = inWriter;
            this.requestedFields = fieldsRequestedDocument;
            this.fieldParameters = inFieldParameters;
            this.Prefix = prefix;

            if (LoadData(objectContext, inVisitUid, fieldsRequestedDocument, inFieldParameters))
            {
                FormatElements();
            }
        }

        /// <summary>
        /// Builds its own output, wrapped in a PatientCase element; when LoadData fails, nothing is
        /// started or written.
        /// </summary>
        override public void Load(ObjectContext context, string fieldsRequestedDocument, Guid inUid, string data, string inFieldParameters)
        {
            fieldParameters = inFieldParameters;

            if (LoadData(context, inUid, fieldsRequestedDocument, inFieldParameters))
            {
                InitializeOutput();
                // The writer is used right after InitializeOutput, so that call must leave it
                // ready.
                writer.WriteStartElement("PatientCase");

                // Include a case attribute/element for Uid
                if (patientCase != null)
                    writer.WriteAttributeString("CaseUid", patientCase.PatientCaseUid.ToString());
                // Left out when the parameters carried no AssessmentFormUid, since the field is
                // then Guid.Empty.
                if (caseFormUid != Guid.Empty)
                    writer.WriteAttributeString("CaseFormUid", caseFormUid.ToString());

                FormatElements();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Gives an empty string when no writer has been assigned; otherwise TerminateOutput
        /// finishes the output.
        /// </summary>
        override public string Save()
        {
            if (writer == null) return "";
            return TerminateOutput();
        }

        /// <summary>
        /// From a Patient root it gathers every case of that patient; from a Visit root it gathers
        /// the visit's single case. Any other root, or no match, returns null rather than an empty
        /// list.
        /// </summary>
        override public List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();

            if (fromRootObject == "Patient")
            {
                PatientCaseFactory patientCaseFactory = new PatientCaseFactory(context);
                string filter = "PatientUid = {0}";
                IEntityObjectList<PatientCase> patientCases = patientCaseFactory.Find(filter, fromUid);
                
                foreach (PatientCase patientCase in patientCases)
                {
                    uids.Add(patientCase.PatientCaseUid);
                }
            }
            else if (fromRootObject == "Visit")
            {
                VisitFactory visitFactory = new VisitFactory(context);
                // The result is dereferenced without a check, so fromUid must name an existing
                // visit.
                cyviRix.Prm.BusinessObject.Visit visit = visitFactory.FindObject(fromUid);

                if (visit.PatientCaseUid != Guid.Empty)
                {
                    uids.Add(visit.PatientCaseUid);
                }
            }

            if (uids.Count > 0)
            {
                return uids;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region ContentSourceBase internal methods

        /// <summary>
        /// Fills patientCase, patientCaseModuleDataList and formLayout, either from objects already
        /// in the context or by fetching them from the store. It returns false when the case or its
        /// module data is missing, and then callers skip all formatting.
        /// </summary>
        protected bool LoadData(ObjectContext context, Guid inUid, string fields, string fieldParameters)
        {
            // Must run first, because both branches filter the module data by caseFormUid.
            ParseCaseFormUid(fieldParameters);

            if (UseContextObjects)
            {
                patientCase = context.GetLocalObject<PatientCase>(inUid);

                if (patientCase == null)
		        {
                    return false;
		        }

                FetchSpecification fs = new FetchSpecification(typeof(PatientCaseModuleData));
                // Takes only module data of this case that belongs to the parsed form; with no
                // parsed uid, the filter compares against Guid.Empty.
                fs.Qualifier = Qualifier.Format("PatientCaseUid={0} AND CaseTypeModuleUid={1}", inUid, caseFormUid);

                patientCaseModuleDataList = context.GetLocalObjects<PatientCaseModuleData>(fs);

                // A null or empty list counts as nothing to show.
                if (patientCaseModuleDataList == null || patientCaseModuleDataList.Count < 1)
                    return false;
                
                // The layout comes from the local context in both branches, and may be missing
                // there.
                formLayout = context.GetLocalObject<ListFormLayout>(caseFormUid);
            }
            else
            {
                FetchSpecification fs = new FetchSpecification(typeof(PatientCase));
                fs.Qualifier = Qualifier.Format("PatientCaseUid={0}", inUid);

                patientCase = context.GetObject<PatientCase>(fs);

                if (patientCase == null)
		        {
                    return false;
		        }

                PatientCaseModuleDataFactory patientCaseModuleDataFactory = new PatientCaseModuleDataFactory(context);

                // Runs the named query with the case uid and form layout uid passed as strings.
                patientCaseModuleDataList = patientCaseModuleDataFactory.FetchEntityList("LoadCustomCaseCSCaseData", "@patientCaseUid", inUid.ToString(), "@formLayoutUid", caseFormUid.ToString());

                if (patientCaseModuleDataList == null || patientCaseModuleDataList.Count < 1)
                    return false;

                // Taken from the local context even in this store-fetching branch, so it is null
                // unless already loaded there.
                formLayout = context.GetLocalObject<ListFormLayout>(caseFormUid);
            }

            return true;
        }
  
        /// <summary>
        /// Goes through the module data in list order. For each entry it writes the author and
        /// date. The first entry that has non-empty ModuleData is parsed and formatted, and the
        /// loop stops there. Entries before it contribute only author and date, and entries after
        /// it contribute nothing.
        /// </summary>
        protected void FormatElements()
        {
            List<String> parms = new List<String>();

            if(patientCaseModuleDataList != null)
            {
                foreach (PatientCaseModuleData caseData in patientCaseModuleDataList)
                {
                    // The author is written only when a Person with that uid is already in the
                    // entry's own context.
                    if(caseData.LastModifiedByUid != Guid.Empty)
                    {
                        Person person = caseData.Context.GetLocalObject<Person>(caseData.LastModifiedByUid);

                        if (person != null)
                        {
                            FormatName("DocumentedBy", person);
                        }
                    }              

                    // Written for every entry visited, including ones without module data.
                    FormatDateNode(FieldNames.DocumentationDate.ToString(), caseData.LastModifiedDate);

                    if (caseData != null && caseData.ModuleData != null && caseData.ModuleData.Length > 0)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(caseData.ModuleData);
                        FormatCustomFields(xmldoc);

                        // Stops after the first entry with module data, so only one XML document
                        // is ever formatted.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a CaseModuleDetail/Table block with one Header per column and one Row per Row
        /// element. After the block it writes one standalone element per control of the first data
        /// element. When the document has no Row element, none of this is written.
        /// </summary>
        private void FormatCustomFields(XmlDocument xmldoc)
        {
            XmlNodeList rowLists = xmldoc.SelectNodes("//Row");

            if (rowLists == null || rowLists.Count < 1) return;

            XmlAttribute valueAttribute = null;
            XmlAttribute labelAttribute = null;
            XmlAttribute checkedAttribute = null;

            // Opens CaseModuleDetail and then Table; both are closed after the row loop.
            writer.WriteStartElement(FieldNames.CaseModuleDetail.ToString());

            writer.WriteStartElement("Table");

            // Write the form title
            List<String> listElementParameters = new List<String>();
            // The first header is the fixed Visit column, which matches the VisitDate cell each
            // row starts with.
            listElementParameters.Add(_fieldName);
            listElementParameters.Add("Visit");
            listElementParameters.Add("Width");
            listElementParameters.Add("90");

            FormatElementNoPrefix(FieldNames.Header.ToString(), "", listElementParameters);

            // Write the list column headers
            XmlNode rowNode = rowLists.Item(0);

            // An XPath beginning with // searches the whole document rather than just this row, so
            // the first data element anywhere defines the headers.
            XmlNodeList listForLooping = rowNode.SelectNodes("//data");

            if (listForLooping != null && listForLooping.Count > 0)
            {
                XmlNode dataNode = listForLooping.Item(0);

                foreach (XmlNode dataEntryNode in dataNode.ChildNodes)
                {
                    labelAttribute = dataEntryNode.Attributes["Label"];
                    checkedAttribute = dataEntryNode.Attributes["Checked"];

                    String name = dataEntryNode.Name;

                    // Only entries with a Label attribute get a header. The label replaces the
                    // element name when it is non-empty and the entry has no Checked attribute.
                    // For example, <Pulse Label="Rate"/> gives "Rate", while <Opt Label="Yes"
                    // Checked="x"/> gives "Opt".
                    if (labelAttribute != null && name != null && name.Length >= 1)
                    {
                        if (labelAttribute.Value.Length > 0 && checkedAttribute == null)
                        {
                            name = labelAttribute.Value;
                        }

                        listElementParameters.Clear();
                        listElementParameters.Add(_fieldName);
                        listElementParameters.Add(name);
                        listElementParameters.Add("Width");
                        listElementParameters.Add("90");
                        FormatElementNoPrefix(FieldNames.Header.ToString(), "", listElementParameters);
                    }
                }
            }

            // Write the list of case data fields/values
            foreach (XmlNode row in rowLists)
            {
                writer.WriteStartElement(FieldNames.Row.ToString());

                //  Write the date this row occurred
                XmlAttribute date = row.Attributes["VisitDate"];

                // VisitDate is read with no null check, so every Row must carry it.
                FormatElementNoPrefix(FieldNames.Column.ToString(), date.Value);

                listForLooping = row.ChildNodes;

                if (listForLooping != null && listForLooping.Count >= 1)
                {
                    XmlNode node = listForLooping.Item(0);

                    // A row whose first child is not data gets no value columns.
                    if (node.Name == "data")
                    foreach (XmlNode over in node.ChildNodes)
                    {
                        valueAttribute = over.Attributes["Value"];
                        String name = over.Name;
                        checkedAttribute = over.Attributes["Checked"];
                        labelAttribute = over.Attributes["Label"];

                        // Only children with a Value attribute produce a cell. A non-empty Value
                        // is written as is. Otherwise, with Checked present, the cell is the Label
                        // if that is non-empty, then the Checked value, then a space. Without
                        // Checked, the cell is a space. For example, Value="" Checked="No"
                        // Label="" gives "No".
                        if (valueAttribute != null && name != null && name.Length >= 1)
                        {
                            if (valueAttribute.Value.Length > 0)
                            {
                                FormatElementNoPrefix(FieldNames.Column.ToString(), valueAttribute.Value);
                            }
                            else if (checkedAttribute != null)
                            {
                                if (labelAttribute == null || labelAttribute.Value.Length < 1)
                                {
                                    if (checkedAttribute.Value.Length > 0)
                                    {
                                        FormatElementNoPrefix(FieldNames.Column.ToString(), checkedAttribute.Value);
                                    }
                                    else
                                    {
                                        FormatElementNoPrefix(FieldNames.Column.ToString(), " ");
                                    }
                                }
                                else
                                {
                                    FormatElementNoPrefix(FieldNames.Column.ToString(), labelAttribute.Value);
                                }
                            }
                            else
                            {
                                FormatElementNoPrefix(FieldNames.Column.ToString(), " ");
                            }
                        }
                    }
                }

                // This closes the Row opened above, whatever its children.
                writer.WriteEndElement();
            }

            // Closes Table, then CaseModuleDetail, in reverse order of opening.
            writer.WriteEndElement();
            writer.WriteEndElement();

            // Format the individual data nodes within the most recent case data xml
            // ie: display each non-list value such as check boxes and text boxes:

            listForLooping = rowNode.SelectNodes("//data");

            // Again the first data element in the whole document; Item returns null when there is
            // none, and the check below then skips this part.
            XmlNode caseDataNode = listForLooping.Item(0);
            String mappedFormat = MakeValidXMLName(formLayout?.Name) + ".";

            if (caseDataNode != null && caseDataNode.Name == "data")
            {
                foreach (XmlNode ctlNode in caseDataNode.ChildNodes)
                {
                    String controlName = ctlNode.Name;
                    valueAttribute = ctlNode.Attributes["Value"];
                    XmlAttribute findTableAttribute = ctlNode.Attributes["FindTableUid"];
                    labelAttribute = ctlNode.Attributes["Label"];
                    XmlAttribute checkedAtt = ctlNode.Attributes["Checked"];

                    // Controls with FindTableUid, and plain controls, are written as name and
                    // Value, and only when both are non-empty. A non-empty Checked writes an
                    // optional ButtonValue element carrying the Label, plus an element named by
                    // the Checked value.
                    if (findTableAttribute != null)
                    {
                        if (controlName != null && controlName.Length > 0 &&
                            valueAttribute != null && valueAttribute.Value != null && valueAttribute.Value.Length > 0)
                        {
                            FormatElement(controlName, valueAttribute.Value);
                        }
                    }
                    else
                        if (checkedAtt != null && checkedAtt.Value != null && checkedAtt.Value.Length > 0)
                        {
                            if (labelAttribute != null && labelAttribute.Value != null && labelAttribute.Value.Length > 0 &&
                                controlName != null && controlName.Length > 0)
                            {
                                FormatElement(controlName + "ButtonValue", labelAttribute.Value);
                            }
                            // The Checked value becomes the element name, with text "true"; for
                            // example, Checked="Left" writes element Left = true.
                            FormatElement(checkedAtt.Value, "true");
                        }
                        else if (controlName != null && controlName.Length > 0 &&
                                 valueAttribute != null && valueAttribute.Value != null && valueAttribute.Value.Length > 0)
                        {
                            FormatElement(controlName, valueAttribute.Value);
                        }
                }
            }
        }
  
        /// <summary>
        /// Pulls the text between the AssessmentFormUid open and close tags in the parameter string
        /// and stores it as caseFormUid. When the tag, the closing tag or any content is missing,
        /// caseFormUid is left unchanged.
        /// </summary>
        private void ParseCaseFormUid(string parameters)
        {
            string assessmentFormTag = "AssessmentFormUid";

            if (parameters == null || parameters.Length < 1 || !parameters.Contains(assessmentFormTag))
            {
                return;
            }

            int fieldStartIndex = parameters.IndexOf(assessmentFormTag);

            if (fieldStartIndex < 0)
            {
                return;
            }

            // IndexOf returns the start of the 17-character tag name, so adding 18 skips the name
            // plus the single character after it, for example the '>' of <AssessmentFormUid>.
            fieldStartIndex += 18; // number of chars in assessmentFormTag and outer characters

            int fieldEndIndex = parameters.IndexOf("</" + assessmentFormTag, fieldStartIndex);

            // An empty value such as <AssessmentFormUid></AssessmentFormUid> makes the end index
            // equal the start index, and the method returns.
            if (fieldEndIndex < 0 || fieldEndIndex <= fieldStartIndex)
            {
                return;
            }

            string guid = parameters.Substring(fieldStartIndex, fieldEndIndex - fieldStartIndex);

            if (guid != null)
            {
                // The Guid constructor throws FormatException when the text is not a GUID, and
                // nothing in this method catches it.
                caseFormUid = new Guid(guid);
            }
        }
        #endregion
    }
}
