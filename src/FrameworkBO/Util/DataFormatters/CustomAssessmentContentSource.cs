using System;
using System.Collections.Generic;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using FrameworkBO.Util.DataFormatters.ContentSourceDtos;
using FrameworkBO.Util.DataFormatters.ContentSourceMappers;
using FrameworkBO.Util.DataFormatters.ContentSourceUtils;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// Specialized dataview for Visit Assessments. Will pull up multiple Assessments in a single print.
    /// </summary>
    public class CustomAssessmentContentSource : ContentSourceBase
    {
        private int maxPerForm = 1;
        private Guid assessmentFormUid = Guid.Empty;
        private string requestedFields;
        private string fieldParameters;
        private const string assessmentFormUidStart = "<AssessmentFormUid>";
        private const string assessmentFormUidEnd = "</AssessmentFormUid>";
        private Visit visit;
        private IEntityObjectList<VisitAssessmentForm> assessmentForms;
        /// <summary>
        /// One mapper instance is shared by every group box formatted by this source.
        /// </summary>
        private ContentSourceMappers.GroupBoxMapper _groupBoxMapper;

        /// <summary>
        /// Builds the CustomAssessmentContentSource object
        /// </summary>
        public CustomAssessmentContentSource()
        {
            _groupBoxMapper = new GroupBoxMapper();
        }

        /// <summary>
        /// Loads the assessment elements.
        /// </summary>
        /// <param name="inWriter">The in writer.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="objectContext">Object context</param>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext objectContext, string fieldsRequestedDocument, Guid inVisitUid, string data, string inFieldParameters)
        {
            // An object context that is already set is kept; the passed one is used only when none
            // is set.
            if (this.objectContext == null)
                this.objectContext = objectContext;

            writer = inWriter;
            requestedFields = fieldsRequestedDocument;
            fieldParameters = inFieldParameters;
            Prefix = prefix;

            // FormatElements needs visit to be set, and that is guaranteed only when LoadData
            // returns true.
            if (LoadData(objectContext, inVisitUid,fieldsRequestedDocument, inFieldParameters))
                FormatElements();
        }
        
        /// <summary>
        /// Loads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fieldsRequestedDocument">The fields requested document.</param>
        /// <param name="inUid">The in uid.</param>
        /// <param name="data">The data.</param>
        /// <param name="inFieldParameters">The in field parameters.</param>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inUid, string data, string inFieldParameters)
        {
            this.objectContext = this.objectContext ?? context;
            requestedFields = fieldsRequestedDocument;
            fieldParameters = inFieldParameters;
            if (LoadData(context, inUid, fieldsRequestedDocument, inFieldParameters))
            {
                // The writer must exist before the wrapping element is written, so output is
                // initialized first.
                InitializeOutput();
                writer.WriteStartElement("AssessmentForm");
                // visit is non-null here because LoadData returned true.
                writer.WriteAttributeString("VisitUid", visit.VisitUid.ToString());
                FormatElements();
                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// Terminates the XML Document and saves it to the data transfer object.
        /// </summary>
        public override string Save()
        {
            // If no load ever produced output, no writer exists, and an empty string is returned.
            if (writer != null)
            {
                return (TerminateOutput());
            }
            else
            {
                return ("");
            }
        }

        /// <summary>
        /// Gets related Guids based on the from object (ex. Patient, Visit). Can include an optional fetch specification.
        /// </summary>
        /// <param name="context">Client data access context</param>
        /// <param name="fromRootObject">The root object (i.e. Visit) for the specification</param>
        /// <param name="querySpecification">An optional fetch qualifier specification</param>
        /// <returns>List of Guids</returns>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo = null)
        {
            // Two from root objects: Visit or Patient
            // If patient, need to grab all visits...this could become a "heavy" operation depending on the number
            // of forms a patient has

            List<Guid> list;	// result
            VisitAssessmentFormFactory factory;
            IEntityObjectList<VisitAssessmentForm> visitAssessmentForms = null;
            Guid visitUid = Guid.Empty;
            Dictionary<string, int> docUsage = new Dictionary<string, int>();

            if (fromRootObject == "Visit")
            {
                // A restricted visit gives an empty list rather than null. Null is returned only
                // for an unsupported root object name.
                if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedVisitUid(fromUid))
                    return new List<Guid>();

                list = new List<Guid>();
                // Isolate parameters
                IsolateParameters(querySpecification);


                // Load visit forms
                factory = new VisitAssessmentFormFactory(context);
                visitAssessmentForms = factory.Find("VisitUid = {0}", fromUid);

                if (visitAssessmentForms != null && visitAssessmentForms.Count > 0)
                {
                    // Sort the collection by display order so when we iterate we get the most recent forms
                    visitAssessmentForms.Sort(
                        VisitAssessmentForm.FieldNames.DisplayOrder,
                        SortDirection.Descending);

                    // Iterate and build our list
                    foreach (VisitAssessmentForm f in visitAssessmentForms)
                    {
                        // A cap of zero or less turns off per-name counting, and every matching
                        // form is listed. In this Visit branch a form is counted before the
                        // assessmentFormUid filter below, so forms that are filtered out still use
                        // up the quota for their name.
                        if (maxPerForm > 0)
                        {
                            // Keep track of each form
                            int usageCount;

                            // Get # of uses, or return 0 if it doesn't exist (and add a new entry)
                            if (docUsage.TryGetValue(f.Name, out usageCount))
                            {
                                // The max per form has been exceeded, so skip
                                if (usageCount >= maxPerForm)
                                    continue;

                                // Update dictionary
                                docUsage.Remove(f.Name);
                                // Removing and then adding the key replaces the stored count. It
                                // has the same effect as setting docUsage[f.Name] = usageCount +
                                // 1.
                                docUsage.Add(f.Name, usageCount + 1);
                            }
                            else
                            {
                                // The first form seen with a name counts as one. With maxPerForm
                                // 1, a second form with the same name is skipped.
                                docUsage.Add(f.Name, 1);
                            }
                        }

                        if (assessmentFormUid == Guid.Empty)
                        {
                            // Add all forms
                            list.Add(f.VisitAssessmentFormUid);
                        }
                        else if (assessmentFormUid == f.AssessmentFormUid)
                        {
                            // Add only certain form
                            list.Add(f.VisitAssessmentFormUid);
                        }
                    }
                }

                return list;
            }
            else if (fromRootObject == "Patient")
            {
                // A restricted patient yields no forms at all.
                if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedPatient)
                    return new List<Guid>();

                list = new List<Guid>();

                // Keep track of # times specific records have been added
                Dictionary<string, int> templateList = new Dictionary<string, int>();

                // Isolate parameters
                IsolateParameters(querySpecification);

                // Load ALL visits for patient
                VisitFactory visitFactory = new VisitFactory(context);
                // Each visit below triggers a separate form query, so the cost grows with the
                // number of visits.
                IEntityObjectList<Visit> visits = visitFactory.Find("PatientUid={0}", fromUid);


                // We want to get the oldest visits first because when we iterate through the data, we want to
                // grab the max records, so we will prefer oldest forms first
                visits.Sort(
                    Visit.FieldNames.VisitDate,
                    SortDirection.Ascending);

                if (visits != null && visits.Count > 0)
                {
                    foreach (Visit visit in visits)
                    {
                        // Load visit forms
                        factory = new VisitAssessmentFormFactory(context);
                        visitAssessmentForms = factory.Find("VisitUid = {0}", visit.VisitUid);

                        // Sort the collection by display order so when we iterate we get the most recent forms
                        if (visitAssessmentForms != null && visitAssessmentForms.Count > 0)
                        {
                            visitAssessmentForms.Sort(
                            VisitAssessmentForm.FieldNames.DisplayOrder,
                           SortDirection.Descending);

                            // Iterate and build our list
                            foreach (VisitAssessmentForm f in visitAssessmentForms)
                            {
                                // In the Patient branch the form-uid filter runs before counting,
                                // so only forms that match count toward the cap.
                                if (assessmentFormUid == Guid.Empty || ((assessmentFormUid != Guid.Empty) && (f.AssessmentFormUid == assessmentFormUid)))
                                {
                                    if (maxPerForm > 0)
                                    {
                                        // Keep track of each form
                                        int usageCount;

                                        // Get # of uses, or return 0 if it doesn't exist (and add a new entry)
                                        if (templateList.TryGetValue(f.Name, out usageCount))
                                        {
                                            // The max per form has been exceeded, so skip
                                            if (usageCount >= maxPerForm)
                                                continue;

                                            // Update dictionary
                                            templateList.Remove(f.Name);
                                            templateList.Add(f.Name, usageCount + 1);
                                        }
                                        else
                                        {
                                            templateList.Add(f.Name, 1);
                                        }
                                    }

                                    // Add all forms
                                    list.Add(f.VisitAssessmentFormUid);
                                }
                            }
                        }
                    }
                }

                return list;
            }

            // Not supported!
            return null;

        }


        /// <summary>
        /// Isolates the parameters.
        /// The following will only serialize records that a context 'Max Per Form' of 1
        /// for the 'HistoryAndPhysicalForm' specified
        ///<Parameters>
        ///<MaxPerForm>1</MaxPerForm>
        ///<AssessmentFormUid>HistoryAndPhysicalForm</AssessmentFormUid>
        ///</Parameters>
        /// </summary>
        /// <param name="input">The input.</param>
        private void IsolateParameters(string input)
        {
            // Parameters
            if (input != null && input.Contains(assessmentFormUidStart))
            {
                // The value sits between the first opening tag and the first closing tag. For
                // "<AssessmentFormUid>X</AssessmentFormUid>" iStart points at X and iEnd at the
                // "<" after it.
                int iStart = input.IndexOf(assessmentFormUidStart) + assessmentFormUidStart.Length;
                int iEnd = input.IndexOf(assessmentFormUidEnd);
                // The text must parse as a Guid, or the constructor throws a FormatException.
                // Nothing here reads a MaxPerForm element, so maxPerForm keeps whatever value it
                // already has.
                assessmentFormUid = new Guid(input.Substring(iStart, iEnd - iStart));
            }
        }

        /// <summary>
        /// Loads the visit.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="inUid">The in uid.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="fieldParameters">The field parameters</param>
        /// <returns>True if load was successful, false if not</returns>
        protected bool LoadData(ObjectContext context, Guid inUid, string fields, string fieldParameters)
        {
            //// Parse for parameters
            ParseAssessmentFormUid(fieldParameters);
            
            // Get visit information
            if (UseContextObjects)
            {
                // inUid may be either a visit uid or a visit assessment form uid. The visit lookup
                // is tried first, and the form lookup is the fallback.
                visit = context.GetLocalObject<Visit>(inUid);
                // Data passed in is not a VisitUid
                if (visit == null)
                {
                    VisitAssessmentForm lForm = context.GetLocalObject<VisitAssessmentForm>(inUid);

                    if(lForm == null)
                        return false;

                    visit = context.GetLocalObject<Visit>(lForm.VisitUid);

                    if(visit == null)
                        return false;

                    // When inUid names a single form, only that form is printed, and
                    // assessmentFormUid is not applied to it.
                    assessmentForms = ObjectContext.EntityMapFactory.CreateEntityList<VisitAssessmentForm>();
                    assessmentForms.Add(lForm);
                }
                else
                {
                    // Get local visit assessments
                    // Since we need to scan for multiple assessment forms and types, we cannot use lookup
                    // by primary key here.  Additionally, the local context deserializes Linq results a lot slower,
                    // so we do need do a lookup on a db guaranteed object context
                    FetchSpecification inFetch = new FetchSpecification(typeof(VisitAssessmentForm));
                    inFetch.Qualifier = Qualifier.Format(
                        "VisitUid={0} and AssessmentFormUid={1}",
                        visit.VisitUid,
                        assessmentFormUid);

                    // The form list is fetched only when a form uid was parsed from the
                    // parameters; without one, as outside context mode, nothing is loaded.
                    if (!assessmentFormUid.Equals(Guid.Empty))
                        assessmentForms = context.GetLocalObjects<VisitAssessmentForm>(inFetch);
                    else
                        return false;
                }
            }
            else
            {
                // Try a visit uid
                FetchSpecification spec = new FetchSpecification(typeof(Visit));
                spec.Qualifier = Qualifier.Format("VisitUid={0}", inUid);
                visit = context.GetObject<Visit>(spec);

                // Data passed in is not a VisitUid
                if (visit == null)
                {
                    FetchSpecification form = new FetchSpecification(typeof(VisitAssessmentForm));
                    form.Qualifier = Qualifier.Format("VisitAssessmentFormUid={0}", inUid);
                    VisitAssessmentForm lForm = context.GetObject<VisitAssessmentForm>(form);


                    if (lForm == null)
                        return false;
                    
                    // The visit spec is reused, retargeted at the form's own visit.
                    spec.Qualifier = Qualifier.Format("VisitUid={0}", lForm.VisitUid);
                    visit = context.GetObject<Visit>(spec);

                    if (visit == null)
                        return false;

                    assessmentForms = ObjectContext.EntityMapFactory.CreateEntityList<VisitAssessmentForm>();
                    assessmentForms.Add(lForm);
                }
                else
                {
                    // Get assessments
                    FetchSpecification multi = new FetchSpecification(typeof(VisitAssessmentForm));
                    multi.Qualifier = Qualifier.Format("VisitUid={0} and AssessmentFormUid={1}", inUid, assessmentFormUid);
                    // Outside context mode, a visit uid without a form uid loads nothing, so the
                    // caller writes no output.
                    if (!assessmentFormUid.Equals(Guid.Empty))
                        assessmentForms = context.GetObjects<VisitAssessmentForm>(multi);
                    else
                        return false;
                }
            }

            // Sort assessment forms - that way our most recent selections will be first
            assessmentForms.Sort(
                VisitAssessmentForm.FieldNames.DisplayOrder,
                SortDirection.Descending);


            //Force load Last Modified By Person Objects
            PersonFactory modifierFactory = new PersonFactory(context);
            // The modifying persons are loaded here so that FormatElements can find them with
            // GetLocalObject on the form's context.
            foreach (VisitAssessmentForm f in assessmentForms)
            {
                if (f.LastModifiedByUid != Guid.Empty)
                    modifierFactory.FindObject(f.LastModifiedByUid);
            }


            return true;
        }

        /// <summary>
        /// Formats the elements.
        /// </summary>
        protected void FormatElements()
        {
            var layoutData = new DesignerContentSourceFields();

            // Visit source
            VisitContentSource visitSource = new VisitContentSource();
            visitSource.UseContextObjects = UseContextObjects;
            visitSource.NestedCall = true;
            visitSource.Load(writer, "InVisit", objectContext, requestedFields, visit.VisitUid, null, null);

            // Patient source
            PatientContentSource patientSource = new PatientContentSource();
            patientSource.UseContextObjects = UseContextObjects;
            patientSource.NestedCall = true;
            patientSource.Load(writer, "For", objectContext, requestedFields, visit.PatientUid, null, null);

            // Provider source
            ProviderContentSource providerSource = new ProviderContentSource();
            providerSource.UseContextObjects = UseContextObjects;
            providerSource.NestedCall = true;
            providerSource.Load(writer, "InVisit", objectContext, requestedFields, visit.ProviderUid, null, null);

            // Tracks element names already written, so a field that appears more than once in the
            // parameters is written only once.
            List<string> docFilledFields = new List<string>();

            // Iterate thru the documents until the first one holding data is rendered
            if (assessmentForms != null)
                foreach (VisitAssessmentForm form in assessmentForms)
                {
                    // Documented by
                    if (form.LastModifiedByUid != Guid.Empty)
                    {
                        Person person = form.Context.GetLocalObject<Person>(form.LastModifiedByUid);
                        if (person != null)
                            FormatName(
                            "DocumentedBy",
                            person);
                    }
                    // The documenter and date are written for every form visited in this loop.
                    // Field values come only from the first form with data, because of the return
                    // below.
                    FormatDateNode(
                        CustomAssessmentContentSource.FieldNames.DocumentationDate.ToString(),
                        form.LastModifiedDate);

                    // Format template fields
                    if (form != null && form.Data != null && form.Data.Length > 0)
                    {
                        // Load XML
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(form.Data);

                        // Remove ControlStates - absolutely should NOT EVER be on document
                        XmlNode states = doc.SelectSingleNode("data/current/ControlStates");
                        // ControlStates is removed before any xpath lookup, so no requested field
                        // can resolve into it.
                        if (states != null)
                            states.ParentNode?.RemoveChild(states);

                        // Load field parameters
                        XmlDocument fDoc = new XmlDocument();
                        XmlNode fRoot =
                            fDoc.CreateNode(XmlNodeType.Element, "FieldParmRoot", null);

                        // This little hack allows the XML parser to parse nodes that do not
                        // have a single root element
                        fRoot.InnerXml = fieldParameters;

                        // Find all fields in this section
                        XmlNodeList fOptions = fRoot.SelectNodes("Field");

                        // Iterate thru each section requested and write it out in the <Field>...</Field> format
                        foreach (XmlNode fOption in fOptions)
                        {
                            string fName = fOption.Attributes[_fieldName].Value;

                            // Bypass InVisit or For, which are navigational fields
                            if (fName == null || fName.StartsWith("For") || fName.StartsWith("InVisit") || fName == "DocumentedByNames" || fName == "DocumentationDate") continue;

                            // A Field with no Format child carries no xpath and is skipped.
                            XmlNode fFormat = fOption.SelectSingleNode("Format");
                            if (fFormat != null)
                            {
                                // Make xpath XML worthy that starts with an integer
                                string xPath = fFormat.Attributes["xpath"].Value;
                                // XML element names cannot begin with a digit, so a path such as
                                // "/3Exam" is rewritten to "/_3Exam" to match the stored node
                                // name. Char.IsNumber at index 1 needs the path to be at least two
                                // characters long.
                                if (xPath.StartsWith("/") && Char.IsNumber(xPath, 1))
                                {
                                    xPath = "/_" + xPath.Substring(1);
                                }

                                if (xPath != null)
                                {
                                    // The current section is preferred; the data root is the
                                    // fallback for values stored outside it.
                                    XmlNode value = doc.SelectSingleNode($"data/current/{xPath}")
                                                    ?? doc.SelectSingleNode($"data/{xPath}");

                                    if (value != null)
                                    {
                                        XmlAttribute guid = value.Attributes["Guid"];
                                        List<string> attList = new List<string>();
                                        if (guid != null)
                                        {
                                            attList.Add("SelectedGuid");
                                            attList.Add(guid.Value);
                                        }

                                        var formDataElement = layoutData.GetElementByControlName(form.AssessmentForm.Data, value.Name);
                                        var xmlInformationDto = new XmlInformationDto
                                        {
                                            userDataNode = value,
                                            userData = doc,
                                            field = fOption,
                                            formData = formDataElement
                                        };

                                        // Procedure-unit controls are written in full by their
                                        // mapper, and the generic value, button and radio handling
                                        // is skipped for them.
                                        if (formDataElement != null && (ContentSourceUtil.IsControlType(value, ControlTypes.ControlProcedureUnits) || ContentSourceUtil.IsControlProcedureUnit(formDataElement)))
                                        {
                                            var procedureUnitsDto = ControlProcedureUnitsMapper.Map(value.OuterXml, value.Name, formDataElement);
                                            FormatElement(procedureUnitsDto.name, procedureUnitsDto.ToString());
                                            continue;
                                        }

                                        // A non-empty Value attribute is the common case and is
                                        // written under the node's own name, with the Guid
                                        // attribute as SelectedGuid when present.
                                        XmlAttribute att = value.Attributes["Value"];

                                        // If there is an attribute value (most common), print it out
                                        if (!ContentSourceUtil.IsNullOrEmtpy(att) && !docFilledFields.Contains(value.Name))
                                        {
                                            FormatElement(value.Name, att.Value, attList);
                                            docFilledFields.Add(value.Name);
                                        }

                                        //If there is no attribute value (i.e. for PrmGroupBox), print out the button which is checked and the value in the button, similarly for Radio buttons
                                        if (!docFilledFields.Contains(value.Name + "ButtonValue") && ContentSourceUtil.IsNullOrEmtpy(att))
                                        {
                                            XmlAttribute cb = value.Attributes["Checked"];
                                            XmlAttribute label = value.Attributes["Label"];

                                            if (ContentSourceUtil.IsControlType(value, ControlTypes.PrmGroupBox) || ContentSourceUtil.IsGroupBox(formDataElement))
                                            {
                                                var groupBoxDto = _groupBoxMapper.Map(xmlInformationDto);
                                                // An unmapped group box still writes an empty
                                                // element, so the field appears in the output.
                                                FormatElement(value.Name + "ButtonValue", groupBoxDto != null ? groupBoxDto.ToString() : string.Empty);
                                                docFilledFields.Add(value.Name + "ButtonValue");
                                            }
                                            else if (cb != null && label != null)
                                            {
                                                // Non-group controls get a button value only when
                                                // both Checked and Label are present.
                                                FormatElement(value.Name + "ButtonValue", label.InnerText);
                                                docFilledFields.Add(value.Name + "ButtonValue");
                                            }
                                        }

                                        //If there is no attribute value (i.e. for PrmGroupBox) and still no value, then simply print its state Checked / UnChecked
                                        if (!docFilledFields.Contains(value.Name))
                                        {
                                            //If it's a radio button print whether the radio button is checked
                                            if (fFormat.Attributes["RadioButton"]?.Value != null)
                                            {
                                                // The last dot-separated segment of the field text
                                                // is used as the element name and as the expected
                                                // Checked value. For "Exam.Side.Left" the element is
                                                // "Left", and it gets True only when Checked equals
                                                // "Left". Split always returns at least one element.
                                                string[] radio = fOption.InnerText.Split('.');
                                                if (radio.Length > 0)
                                                {
                                                    int lastIndex = radio.Length - 1;
                                                    if (!docFilledFields.Contains(radio[lastIndex]))
                                                    {
                                                        FormatElement(radio[lastIndex], (value.Attributes["Checked"] != null && value.Attributes["Checked"].Value == radio[lastIndex].Trim()).ToString());
                                                        docFilledFields.Add(radio[lastIndex]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stops after the first form that holds data; later forms in the list,
                        // which are sorted by descending display order, are not rendered.
                        return;
                    }
                }
        }
        
        /// <summary>
        /// Parses the assessment form UID.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void ParseAssessmentFormUid(string parameters)
        {
            // Nothing to parse if there are no parameters
            if (parameters == null || parameters.Length < 1 || !parameters.Contains("AssessmentFormUid")) return;

            // Get Assessment Form Uid
            int position = parameters.IndexOf("AssessmentFormUid");
            if (position < 0) return;
            // Skips the 17 characters of "AssessmentFormUid" plus the closing ">" of the opening
            // tag, so for "<AssessmentFormUid>abc</AssessmentFormUid>" the substring starts at
            // "abc". The match is on the bare name, so the first occurrence must be the opening
            // tag.
            position += 18;
            // The search starts after the opening tag, so the end tag found is the one that closes
            // it. An empty value, where posEnd equals position, leaves the current
            // assessmentFormUid unchanged.
            int posEnd = parameters.IndexOf("</AssessmentFormUid", position);
            if (posEnd < 0 || posEnd <= position) return;
            string uidValue = parameters.Substring(position, posEnd - position);
            // The text between the tags must be a Guid string; anything else makes the Guid
            // constructor throw a FormatException.
            if (uidValue != null) assessmentFormUid = new Guid(uidValue);
        }
        
        /// <summary>
        /// Flattened names for Assessment Documentation
        /// </summary>
        public enum FieldNames
        {
            /// <summary>
            /// Names of people responsible for each document
            /// </summary>
            DocumentedByNames,
            /// <summary>
            /// Date of last edit for each document
            /// </summary>
            DocumentationDate
        }
    }
}
