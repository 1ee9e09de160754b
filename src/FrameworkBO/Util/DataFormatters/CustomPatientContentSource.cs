/*
 * Writes selected values from a patient's user-defined XML into output XML. Load calls LoadData,
 * which resolves the patient from the given uid. When no patient has that uid, the uid is tried as
 * a visit uid and the visit's patient is used instead. FormatElements then goes through the Field
 * elements of the field parameters. Each Field's Format xpath selects a control under the data
 * root, and the control is written as a value, a radio-button state or a ButtonValue label. A name
 * is written at most once per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Neo.Core;

using cyviRix.Prm.BusinessObject;
using cyviRix.FrameworkBO.Util.ChartAccess;

namespace FrameworkBO.Util.DataFormatters
{
    class CustomPatientContentSource : ContentSourceBase
    {
        #region Private members
        private string requestedFields;
        private string fieldParameters;
        /// <summary>
        /// Null when neither lookup finds a patient; FormatElements then writes nothing.
        /// </summary>
        private Patient patient;

        /// <summary>
        /// Set only through WithinVisit: true for any non-empty uid, false for Guid.Empty.
        /// </summary>
        private bool withinVisit = false;
        private Guid withinVisitUid = Guid.Empty;
        #endregion

        #region ContentSourceBase Implementation

        /// <summary>
        /// Writes into the caller's writer with no wrapper; the objectContext field keeps the first
        /// context given.
        /// </summary>
        override public void Load(XmlTextWriter inWriter, string prefix, ObjectContext objectContext, string fieldsRequestedDocument, Guid inPatientUid, string data, string inFieldParameters)
        {
            if (this.objectContext == null)
            {
                this.objectContext = objectContext;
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
        /// The PatientUid attribute carries the uid as passed in, even when the patient was found
        /// through a visit with that uid.
        /// </summary>
        override public void Load(ObjectContext context, string fieldsRequestedDocument, Guid inPatientUid, string data, string inFieldParameters)
        {
            fieldParameters = inFieldParameters;

            if (LoadData(context, inPatientUid, fieldsRequestedDocument, inFieldParameters))
            {
                InitializeOutput();
                writer.WriteStartElement("Patient");
                writer.WriteAttributeString("PatientUid", inPatientUid.ToString());
                FormatElements();
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// An empty string when no writer has been assigned; otherwise the result of
        /// TerminateOutput.
        /// </summary>
        override public string Save()
        {
            if (writer == null) return "";

            return TerminateOutput();
        }

        /// <summary>
        /// Unlike the case source, this always returns an empty list, never null.
        /// </summary>
        override public List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();

            return uids;
        }

        /// <summary>
        /// Assigning Guid.Empty also clears the withinVisit flag, so there is no separate way to
        /// turn it off.
        /// </summary>
        public Guid WithinVisit
        {
            get
            {
                return withinVisitUid;
            }
            set
            {
                withinVisitUid = value;
                withinVisit = (withinVisitUid != Guid.Empty);
            }
        }
        #endregion

        #region ContentSourceBase internal methods

        /// <summary>
        /// Tries the uid as a patient's PersonUid first, then as a VisitUid whose PatientUid is
        /// retried. The local-object branch never touches the store.
        /// </summary>
        protected bool LoadData(ObjectContext context, Guid inPatientUid, string fields, string fieldParameters)
        {
            PrepareMappings(fieldParameters, context);

            if (UseContextObjects)
            {
                FetchSpecification fs = new FetchSpecification(typeof(Patient));
                fs.Qualifier = Qualifier.Format("PersonUid={0}", inPatientUid);

                patient = context.GetLocalObject<Patient>(fs);

                if (patient == null)
                {
                    // Allows for the use of visit uid to get the patient object	
                    FetchSpecification fsVisit = new FetchSpecification(typeof(Visit));
                    fsVisit.Qualifier = Qualifier.Format("VisitUid={0}", inPatientUid);

                    Visit visit = context.GetLocalObject<Visit>(fsVisit);

                    // See if we found a visit from the Uid (will be null if the Uid is that of the patient)
                    if (visit != null)
                    {
                        // Retry to get the patient entity
                        fs.Qualifier = Qualifier.Format("PersonUid={0}", visit.PatientUid);

                        patient = context.GetLocalObject<Patient>(fs);
                    }
                }
            }
            else
            {
                FetchSpecification fs = new FetchSpecification(typeof(Patient));
                fs.Qualifier = Qualifier.Format("PersonUid={0}", inPatientUid);

                patient = context.GetObject<Patient>(fs);

                if (patient == null)
                {
                    // Allows for the use of visit uid to get the patient object	
                    FetchSpecification fsVisit = new FetchSpecification(typeof(Visit));
                    fsVisit.Qualifier = Qualifier.Format("VisitUid={0}", inPatientUid);

                    Visit visit = context.GetObject<Visit>(fsVisit);

                    // See if we found a visit from the Uid (will be null if the Uid is that of the patient)
                    if (visit != null)
                    {
                        // Retry to get the patient entity
                        fs.Qualifier = Qualifier.Format("PersonUid={0}", visit.PatientUid);

                        patient = context.GetObject<Patient>(fs);
                    }
                }
            }
            // Returns true even when no patient was found, so the standalone Load still writes an
            // empty Patient element.
            return true;
        }

        /// <summary>
        /// The field parameters are parsed once per call. The user-defined XML is parsed only when
        /// it is non-empty. Errors while resolving a single field are swallowed, so that field is
        /// simply left out.
        /// </summary>
        protected void FormatElements()
        {
            if (patient != null && patient.UserDefinedXml != null && patient.UserDefinedXml.Length > 0)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(patient.UserDefinedXml);

                XmlDocument xmldocFieldParms = new XmlDocument();
                // Wrapping the parameters in FieldParmRoot lets a fragment with several sibling
                // Field elements be parsed; malformed parameters make the InnerXml assignment
                // throw.
                XmlNode fieldParmRoot = xmldocFieldParms.CreateNode(XmlNodeType.Element, "FieldParmRoot", null);
                fieldParmRoot.InnerXml = fieldParameters;

                XmlNodeList fieldNodes = fieldParmRoot.SelectNodes("Field");

                // Save the names of the items added so we don't duplicate
                List<String> namesAdded = new List<String>();

                foreach (XmlNode fieldItem in fieldNodes)
                {
                    XmlNode format = fieldItem.SelectSingleNode("Format");
                    if (format != null)
                    {
                        // This is read outside the try, so a Format without an xpath attribute
                        // throws out of the whole method.
                        String xPath = format.Attributes["xpath"].Value;

                        if (xPath != null)
                        {
                            string radioButtonName = null;                        

                            if (format.Attributes["RadioButton"] != null)
                            {
                                radioButtonName = format.Attributes["RadioButton"].Value;
                            }

                            // The xpath is relative to the data root; for example, xpath
                            // Vitals/Pulse selects data/Vitals/Pulse.
                            XmlNode controlValue = xmldoc.SelectSingleNode("data/" + xPath);

                            if (controlValue != null)
                            {
                                XmlAttribute guidAttribute = controlValue.Attributes["Guid"];
                                List<string> listElementParameters = new List<string>();

                                try
                                {
                                    if (guidAttribute != null && !String.IsNullOrEmpty(guidAttribute.Value))
                                    {
                                        Guid guid;
                                        // Only the part before the first ';' has to parse as a
                                        // Guid; for Guid="<guid>;more", just <guid> becomes
                                        // SelectedGuid and is looked up for a MappedValue.
                                        string[] splitOne = guidAttribute.Value.Split(
                                            new Char[] { ';' });

                                        if (Guid.TryParse(splitOne[0], out guid))
                                        {
                                            listElementParameters.Add("SelectedGuid");
                                            listElementParameters.Add(splitOne[0]);
                                            string mappedValue = FindMappedValue(controlValue.Name, guid);

                                            if (mappedValue.Length > 0)
                                            {
                                                listElementParameters.Add("MappedValue");
                                                listElementParameters.Add(mappedValue);
                                            }
                                        }
                                    }
                                    
                                    // Radio fields skip the plain-value branch: they write a true
                                    // or false element for the option, then the group's label
                                    // once.
                                    if (radioButtonName != null)
                                    {
                                        string[] splitData = fieldItem.InnerText.Split(new Char[] { '.' });

                                        if (splitData != null && splitData.Length > 0)
                                        {
                                            int pos = splitData.Length - 1;
                                            if (!namesAdded.Contains(splitData[pos]))
                                            {
                                                // The option is the last dot-separated part of the
                                                // Field text, and its value is bool.ToString. For
                                                // example, text "Sex.Female" with Checked="Female"
                                                // writes Female = "True"; a different Checked value
                                                // writes "False".
                                                FormatElement(splitData[pos], (((controlValue.Attributes["Checked"] != null) && (controlValue.Attributes["Checked"].Value == splitData[pos].Trim())).ToString()));
                                                namesAdded.Add(splitData[pos]);
                                            }
                                        }

                                        // Written once per control name, from the Label text, and
                                        // only when both Checked and Label exist.
                                        if (!namesAdded.Contains(controlValue.Name + "ButtonValue"))
                                        {
                                            XmlAttribute checkedAtt = controlValue.Attributes["Checked"];
                                            XmlAttribute labelAtt = controlValue.Attributes["Label"];

                                            if (checkedAtt != null && labelAtt != null)
                                            {
                                                FormatElement((controlValue.Name + "ButtonValue"), labelAtt.InnerText);
                                                namesAdded.Add(controlValue.Name + "ButtonValue");
                                            }
                                        }
                                    }

                                    else if (!namesAdded.Contains(controlValue.Name))
                                    {
                                        // Skipped when an earlier Field already wrote this control
                                        // name; a missing Value attribute throws here and the
                                        // catch drops only this field.
                                        FormatElement(controlValue.Name, controlValue.Attributes["Value"].Value, listElementParameters);
                                        namesAdded.Add(controlValue.Name);
                                    }
                                }
                                catch
                                {
                                    // Eat the error, just don't show this field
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
