/*
 * Writes fields from a visit's stored XML data into output XML. Each requested field is matched to
 * its control in the visit's form layout. LoadData puts the VisitData in the visit field. For each
 * Field in the field parameters, FormatElements takes the xpath prefix before the first '/' and
 * looks up the form layout linked to the visit's clinical note type under that tag. It then
 * selects the control under the data root. Depending on the control it writes a procedure-units
 * summary, a value or code description, a ButtonValue label or group-box summary, or radio-button
 * states. Output is tracked by xpath so that each field is written once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Neo.Core;
using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util.ChartAccess;
using FrameworkBO.Util.DataFormatters.ContentSourceMappers;
using FrameworkBO.Util.DataFormatters.ContentSourceUtils;
using FrameworkBO.Util.DataFormatters.ContentSourceDtos;

namespace FrameworkBO.Util.DataFormatters
{
    class CustomVisitContentSource : ContentSourceBase
    {
        private string requestedFields;
        private string fieldParameters;
        /// <summary>
        /// Its Data string holds the visit XML that FormatElements parses.
        /// </summary>
        private VisitData visit;
        /// <summary>
        /// Created once in the constructor and shared by every field this instance formats.
        /// </summary>
        private GroupBoxMapper _groupBoxMapper;

        public CustomVisitContentSource() : base()
        {
            _groupBoxMapper = new GroupBoxMapper();
        }

        #region ContentSourceBase Implementation

        /// <summary>
        /// Writes into the caller's writer with no wrapper; LoadData receives the stored
        /// objectContext, which may be a context from an earlier call.
        /// </summary>
        override public void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument, Guid inPatientUid, string data, string inFieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }

            this.writer = inWriter;
            this.requestedFields = fieldsRequestedDocument;
            this.fieldParameters = inFieldParameters;
            this.Prefix = prefix;

            if (LoadData(objectContext, inPatientUid, fieldsRequestedDocument, inFieldParameters))
            {
                FormatElements();
            }
        }

        /// <summary>
        /// Wraps the output in a Visit element. It uses the stored objectContext rather than
        /// context, so an instance keeps working against the first context it was given.
        /// </summary>
        override public void Load(ObjectContext context, string fieldsRequestedDocument, Guid inVisitUid, string data, string inFieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }

            fieldParameters = inFieldParameters;

            if (LoadData(objectContext, inVisitUid, fieldsRequestedDocument, inFieldParameters))
            {
                InitializeOutput();
                writer.WriteStartElement("Visit");

                // Write a visit attribute/element for Uid
                writer.WriteAttributeString("VisitUid", inVisitUid.ToString());

                FormatElements();

                writer.WriteEndElement();
            }
        }

        override public string Save()
        {
            if (writer == null) return "";

            return TerminateOutput();
        }

        override public List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();

            return uids;
        }

        #endregion

        #region ContentSourceBase internal methods

        /// <summary>
        /// Reads the visit either from the local context by uid or from the store by VisitUid; a
        /// missing visit returns false and blocks all formatting.
        /// </summary>
        protected bool LoadData(ObjectContext context, Guid inVisitUid, string fields, string fieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }

            if (UseContextObjects)
            {
                visit = objectContext.GetLocalObject<VisitData>(inVisitUid);
            }
            else
            {
                FetchSpecification fs = new FetchSpecification(typeof(VisitData));
                fs.Qualifier = Qualifier.Format("VisitUid={0}", inVisitUid);

                visit = objectContext.GetObject<VisitData>(fs);
            }

            if (visit == null)
            {
                return false;
            }

            return true;
        }
        
        // Gets the visit information
        // variables to fields
        protected void FormatElements()
        {
            // Used below to find the layout's definition element for each control name.
            DesignerContentSourceFields designerFields = new DesignerContentSourceFields();
            List<KeyValuePair<string, ListFormLayout>> formLayouts = new List<KeyValuePair<String, ListFormLayout>>();
            
            if (visit != null && visit.Data != null && visit.Data.Length > 0)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(visit.Data);

                XmlDocument xmldocFieldParms = new XmlDocument();
                XmlNode fieldParmRoot = xmldocFieldParms.CreateNode(XmlNodeType.Element, "FieldParmRoot", null);
                fieldParmRoot.InnerXml = fieldParameters;

                XmlNodeList fieldNodes = fieldParmRoot.SelectNodes("Field");

                // Save the names of the items added so we don't duplicate
                List<String> namesAdded = new List<String>();

                foreach (XmlNode fieldItem in fieldNodes)
                {
                    List<string> listElementParameters = new List<string>();

                    XmlNode format = fieldItem.SelectSingleNode("Format");

                    if (format != null)
                    {
                        String xPath = format.Attributes["xpath"].Value;

                        if (xPath != null)
                        {
                            ListFormLayout formLayout = null;
                            // For xpath "Vitals/Pulse" the prefix is "Vitals"; an xpath without
                            // '/' gives an empty prefix.
                            int slashIndex = xPath.IndexOf('/');
                            String formLayoutClinicalNoteType = slashIndex < 0 ? String.Empty : xPath.Substring(0, slashIndex);

                            // With no prefix, no layout is found, and the check further down
                            // requires a layout, so such a field writes nothing.
                            if (!String.IsNullOrEmpty(formLayoutClinicalNoteType)) // only for designer created content sources (they'll have the template uid)
                            {
                                foreach (KeyValuePair<string, ListFormLayout> kvp in formLayouts)
                                {
                                    if (kvp.Key == formLayoutClinicalNoteType)
                                    {
                                        formLayout = kvp.Value;
                                        break;
                                    }
                                }

                                if (formLayout == null)
                                {
                                    // The link is matched on the visit's clinical note type and on
                                    // the prefix as DataTag; without a Visit, Guid.Empty is used
                                    // as the note type.
                                    RelFormLayoutClinicalNoteType relFormLayout = new RelFormLayoutClinicalNoteTypeFactory(visit.Context).FindFirst("ClinicalNoteTypeUid={0} AND DataTag={1}",
                                        (visit.Visit == null) ? Guid.Empty : visit.Visit.ClinicalNoteTypeUid, formLayoutClinicalNoteType);

                                    formLayout = relFormLayout == null ? null : relFormLayout.FormLayout;
                                }
                            }

                            // Every element written for this field carries the xpath. SelectedGuid
                            // is added after it, using the whole Guid attribute value without
                            // splitting on ';'.
                            listElementParameters.Add("Xpath");
                            listElementParameters.Add(xPath);
                                
                            XmlNode controlValue = xmldoc.SelectSingleNode("data/" + xPath);

                            if (controlValue != null && formLayout != null)
                            {
                                XmlAttribute guidAttribute = controlValue.Attributes["Guid"];

                                if (guidAttribute != null)
                                {
                                    listElementParameters.Add("SelectedGuid");
                                    listElementParameters.Add(guidAttribute.Value);
                                }

                                // Null when the layout has no control of this name; the
                                // procedure-units test is then made only on the data node.
                                XmlElement element = designerFields.GetElementByControlName(formLayout.Data, controlValue.Name);
                                XmlInformationDto xmlInformation = new XmlInformationDto() { userDataNode = controlValue, userData = xmldoc, field = fieldItem, formData = element };

                                if (element != null)
                                {
                                    if (controlValue.IsControlType(ControlTypes.ControlProcedureUnits) || 
                                        element.IsControlProcedureUnit())
                                    {
                                        // This branch ends the field with continue, so it records
                                        // nothing in namesAdded, and a later field with the same
                                        // xpath writes again.
                                        ControlProcedureUnitsDto controlProcedureUnits = ControlProcedureUnitsMapper.Map(controlValue.OuterXml, xPath, element);

                                        FormatElement(controlProcedureUnits.name, controlProcedureUnits.ToString(), listElementParameters);

                                        continue;
                                    }
                                }

                                XmlAttribute valueAttribute = controlValue.Attributes["Value"];

                                // Duplicates are tracked by xpath, not by control name. A Value
                                // attribute wins; without one, a Code09 or Code10 node writes its
                                // Description, when there is one.
                                if (!namesAdded.Contains(xPath) && controlValue.Attributes["Value"] != null)
                                {
                                    FormatElement(controlValue.Name, controlValue.Attributes["Value"].Value, listElementParameters);
                                    namesAdded.Add(xPath);
                                }
                                else if (!namesAdded.Contains(xPath))
                                {
                                    if (controlValue.Attributes["Code09"] != null || controlValue.Attributes["Code10"] != null)
                                    {
                                        if (controlValue.Attributes["Description"] != null)
                                        {
                                            FormatElement(controlValue.Name, controlValue.Attributes["Description"].Value, listElementParameters); 
                                            namesAdded.Add(xPath);
                                        }
                                    }
                                }
                                
                                // Runs only when Value exists but is empty, which is how checkable
                                // and group controls are represented here.
                                if (!namesAdded.Contains(xPath + "ButtonValue") && valueAttribute != null && String.IsNullOrEmpty(valueAttribute.Value))
                                {
                                    XmlAttribute checkedAtt = controlValue.Attributes["Checked"];
                                    XmlAttribute labelAtt = controlValue.Attributes["Label"];

                                    // Group boxes are summarised by the mapper, and a null result
                                    // writes an empty ButtonValue; other controls write their
                                    // Label, but only when Checked is also present.
                                    if (controlValue.IsControlType(ControlTypes.PrmGroupBox) || element.IsGroupBox())
                                    {
                                        GroupBoxDto groupBox = _groupBoxMapper.Map(xmlInformation);
                                        FormatElement((controlValue.Name + "ButtonValue"), groupBox != null ? groupBox.ToString() : string.Empty);
                                        namesAdded.Add(xPath + "ButtonValue");
                                    }
                                    else if (checkedAtt != null && labelAtt != null)
                                    {
                                        FormatElement((controlValue.Name + "ButtonValue"), labelAtt.InnerText);
                                        namesAdded.Add(xPath + "ButtonValue");
                                    }
                                }

                                if (!namesAdded.Contains(controlValue.Name))
                                {
                                    // Runs for any Format with a RadioButton attribute. The last
                                    // dot-separated part of the Field text becomes the element
                                    // name, and its value is "True" only when Checked equals that
                                    // trimmed part.
                                    if (format.Attributes["RadioButton"]?.Value != null)
                                    {
                                        string[] splitData = fieldItem.InnerText.Split(new Char[] { '.' });

                                        if (splitData != null && splitData.Length > 0)
                                        {
                                            int pos = splitData.Length - 1;
                                            if (!namesAdded.Contains(splitData[pos]))
                                            {
                                                FormatElement(splitData[pos], (((controlValue.Attributes["Checked"] != null) && (controlValue.Attributes["Checked"].Value == splitData[pos].Trim())).ToString()));
                                                namesAdded.Add(splitData[pos]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
