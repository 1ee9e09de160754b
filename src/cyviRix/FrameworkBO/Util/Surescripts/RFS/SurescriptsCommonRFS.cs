/*
 * Base logic that turns a formulary-and-benefit response (BenefitResponse) into display data. A
 * static constructor fills code-to-label tables once. Each instance keeps caches of pharmacy names
 * and details by NCPDP ID, medid by 11-digit product code, and drug details. SetNCPDPDictionary
 * and SetNDCDictionary fill the first caches with one batched query each; GetMedId, DrugPreFetch
 * and the drug helpers then read them, so SetNDCDictionary must run before those helpers can find
 * anything. The base also provides schema validation, required-field change detection,
 * display-medication selection, formulary and copay text shortening, and coverage-factor strings
 * built from stored rows, and every database step locks on the shared ObjectContext.
 */
using AppService.Core.Models.Surescripts.Medication;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Surescripts.RFS;
using AppService.Core.Models.Surescripts;
using AppService.Core.Models.Surescripts.RFS;
using AppService.Core.Models.Surescripts.PMBC;
using AppService.Core.Models.Common;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace cyviRix.FrameworkBO.Util.Surescripts.RFS
{
    /// <summary>
    /// Members are static or protected, so subclasses share the static label tables but each
    /// instance owns its own caches and validation error text.
    /// </summary>
    public abstract class SurescriptsCommonRFS
    {
        /// <summary>
        /// Formulary status code to label, shared by all instances and only read after the static
        /// constructor. The "#" entry is a format template whose {0} takes the preferred level.
        /// </summary>
        protected static Dictionary<string, string> FormularyStatusDictionary;
	    /// <summary>
	    /// Coverage list type to the label that starts each string built by GetOldCoverageFactors.
	    /// TM and RD map to empty text because that method writes their whole text in their own
	    /// branches.
	    /// </summary>
	    protected static Dictionary<string, string> FormularyCoverageDictionary;
        /// <summary>
        /// Quantity limit period code to a format template. GetOldCoverageFactors passes
        /// QuantityUnits as {0}; templates without {0}, such as "Lifetime", ignore it.
        /// </summary>
        protected static Dictionary<string, string> QuantityTimePeriodDictionary;
        /// <summary>
        /// Step diagnosis qualifier to the name of its code system, inserted before the diagnosis
        /// code in step medication text.
        /// </summary>
        protected static Dictionary<string, string> StepDiagnosisCodeDictionary;
        /// <summary>
        /// Text message type to label. GetOldCoverageFactors uses it both for TM text rows and as
        /// the link text of RD rows, keyed by ResourceLinkType.
        /// </summary>
        protected static Dictionary<string, string> TextMessageTypeDictionary;

        /// <summary>
        /// Keys are PharmacyType1 member names produced by ToString, so a lookup must pass the same
        /// enum name and not a raw code.
        /// </summary>
        protected static Dictionary<string, string> PharmacyTypeDictionary;
        /// <summary>
        /// Labels start with " - " so they can be appended straight after a quantity; two qualifier
        /// codes share each of the first two labels.
        /// </summary>
        protected static Dictionary<string, string> QuantityCodeListQualifierDictionary;
        protected static Dictionary<string, string> PriorAuthorizationStatusDictionary;
        protected static Dictionary<string, string> CompoundInfoDictionary;

        /// <summary>
        /// Per-instance cache of NCPDP ID to pharmacy display name. A name taken from the response
        /// goes in first; a database name only fills IDs still missing, and no entry is ever
        /// overwritten.
        /// </summary>
        protected Dictionary<string, string> NCPDPDictionary = new Dictionary<string, string>();
        /// <summary>
        /// NCPDP ID to a full PharmacyDto, built only for master pharmacies that have an active
        /// ListPharmacy row.
        /// </summary>
        protected Dictionary<string, PharmacyDto> PharmacyDictionary = new Dictionary<string, PharmacyDto>();
        /// <summary>
        /// 11-digit product code (as made by ConvertNDC2PMID) to medid, filled by SetNDCDictionary.
        /// The GetMedId overloads return 0 for any code missing here.
        /// </summary>
        protected Dictionary<string, int> NDCDictionary = new Dictionary<string, int>();
        /// <summary>
        /// 11-digit product code to drug details, filled lazily by DrugPreFetch. A null value marks
        /// a code that was looked up without a match, so it is not queried again.
        /// </summary>
        protected Dictionary<string, DrugDto> DrugDictionary = new Dictionary<string, DrugDto>();
        /// <summary>
        /// Messages from the most recent Validate call; Validate replaces it at the start, so read
        /// it after Validate returns false.
        /// </summary>
        protected StringBuilder _xmlSchemaError = new StringBuilder();

        /// <summary>
        /// Runs once before the class is first used. Dictionary.Add throws on a repeated key, so
        /// every key must stay unique within its table or the type fails to initialise.
        /// </summary>
        static SurescriptsCommonRFS()
        {
            FormularyStatusDictionary = new Dictionary<string, string>();
		    FormularyCoverageDictionary = new Dictionary<string, string>();
            QuantityTimePeriodDictionary = new Dictionary<string, string>();
            StepDiagnosisCodeDictionary = new Dictionary<string, string>();
            TextMessageTypeDictionary = new Dictionary<string, string>();

            PharmacyTypeDictionary = new Dictionary<string, string>();
            QuantityCodeListQualifierDictionary = new Dictionary<string, string>();
            PriorAuthorizationStatusDictionary = new Dictionary<string, string>();
            CompoundInfoDictionary = new Dictionary<string, string>();
            #region Initialize PharmacyTypeDictionary
            // ToString on an enum gives the member name, so the stored keys read
            // "Item90DayAtRetail", "Mail" and so on.
            PharmacyTypeDictionary.Add(PharmacyType1.Item90DayAtRetail.ToString(), "Retail (90 Day)");
            PharmacyTypeDictionary.Add(PharmacyType1.Mail.ToString(), "Mail");
            PharmacyTypeDictionary.Add(PharmacyType1.Retail.ToString(), "Retail");
            PharmacyTypeDictionary.Add(PharmacyType1.Specialty.ToString(), "Specialty");
            #endregion
            #region Initialize QuantityCodeListQualifierDictionary
            // Both Item40 and UQ show as remaining quantity, and Item87 and CF both show as
            // quantity received.
            QuantityCodeListQualifierDictionary.Add(QuantityCodeListQualifierCode.Item40.ToString(), " - Remaining Qty");
            QuantityCodeListQualifierDictionary.Add(QuantityCodeListQualifierCode.UQ.ToString(), " - Remaining Qty");
            QuantityCodeListQualifierDictionary.Add(QuantityCodeListQualifierCode.Item87.ToString(), " - Quantity Received");
            QuantityCodeListQualifierDictionary.Add(QuantityCodeListQualifierCode.CF.ToString(), " - Quantity Received");
            QuantityCodeListQualifierDictionary.Add(QuantityCodeListQualifierCode.QS.ToString(), " - Quantity Sufficient");
            #endregion
            #region Initialize PriorAuthorizationStatusDictionary
            PriorAuthorizationStatusDictionary.Add(PriorAuthorizationStatusCode.A.ToString(), "Approved");
            PriorAuthorizationStatusDictionary.Add(PriorAuthorizationStatusCode.D.ToString(), "Denied");
            PriorAuthorizationStatusDictionary.Add(PriorAuthorizationStatusCode.F.ToString(), "Deferred");
            PriorAuthorizationStatusDictionary.Add(PriorAuthorizationStatusCode.N.ToString(), "Not Required");
            PriorAuthorizationStatusDictionary.Add(PriorAuthorizationStatusCode.R.ToString(), "Requested");
            #endregion
            #region Initialize CompoundInfoDictionary
            CompoundInfoDictionary.Add(CompoundCode.Item0.ToString(), "Not Specified");
            CompoundInfoDictionary.Add(CompoundCode.Item1.ToString(), "Not a Compound—Medication that is available commercially as a dispensable product");
            CompoundInfoDictionary.Add(CompoundCode.Item2.ToString(), "Compound");
            #endregion
            #region Initialize FormularyStatusDictionary
            // The four fixed codes get fixed text. Callers fill the "#" template with
            // string.Format, for example level 2 gives "On-Formulary/Preferred Level 2".
            FormularyStatusDictionary.Add("-1", "Unknown");
            FormularyStatusDictionary.Add("0", "Not Reimbursable");
            FormularyStatusDictionary.Add("1", "Not Formulary");
            FormularyStatusDictionary.Add("2", "On-Formulary/Non-Preferred");
            FormularyStatusDictionary.Add("#", "On-Formulary/Preferred Level {0}");
            #endregion
            #region Initialize FormularyCoverageDictionary
            FormularyCoverageDictionary.Add("DE", "Product Coverage Exclusion");
            FormularyCoverageDictionary.Add("PA", "Prior Authorization");
            FormularyCoverageDictionary.Add("MN", "Medical Necessity");
            FormularyCoverageDictionary.Add("ST", "Step Therapy"); // Sometimes called Plan Based Coverage
            FormularyCoverageDictionary.Add("GL", "Gender Limit");
            FormularyCoverageDictionary.Add("AL", "Age Limit");
            FormularyCoverageDictionary.Add("QL", "Quantity Limit");
            FormularyCoverageDictionary.Add("SM", "Step Medication");
            // Empty labels keep TM and RD rows from getting a prefix before the text their own
            // branches build.
            FormularyCoverageDictionary.Add("TM", string.Empty);
            FormularyCoverageDictionary.Add("RD", string.Empty);
            #endregion
            #region Initialize QuantityTimePeriodDictionary
            // The "{0}" templates receive QuantityUnits, so units "30" with "DY" give "30 Days";
            // "SP" ignores the units.
            QuantityTimePeriodDictionary.Add("DY", "{0} Days");
            QuantityTimePeriodDictionary.Add("LT", "Lifetime");
            QuantityTimePeriodDictionary.Add("PD", "Per Dispensing");
            QuantityTimePeriodDictionary.Add("SP", "Date Range");
            QuantityTimePeriodDictionary.Add("CY", "{0} Calendar Years");
            QuantityTimePeriodDictionary.Add("CQ", "{0} Calendar Quarters");
            QuantityTimePeriodDictionary.Add("CM", "{0} Calendar Months");
            #endregion
            #region Initialize StepDiagnosisCodeDictionary
            StepDiagnosisCodeDictionary.Add("01", "ICD9");
            StepDiagnosisCodeDictionary.Add("02", "ICD10");
            StepDiagnosisCodeDictionary.Add("03", "NCCI");
            StepDiagnosisCodeDictionary.Add("04", "SNOMED");
            StepDiagnosisCodeDictionary.Add("05", "CDT");
            StepDiagnosisCodeDictionary.Add("06", "FDB-MDDB");
            StepDiagnosisCodeDictionary.Add("07", "DSM IV");
            #endregion
            #region Initialize TextMessageTypeDictionary
            TextMessageTypeDictionary.Add("AL", "Age Limits");
            TextMessageTypeDictionary.Add("CP", "Copay");
            TextMessageTypeDictionary.Add("DE", "Product Coverage Exclusion");
            TextMessageTypeDictionary.Add("FM", "Formulary");
            TextMessageTypeDictionary.Add("GI", "Text");
            TextMessageTypeDictionary.Add("GL", "Gender Limits");
            TextMessageTypeDictionary.Add("PA", "Prior Authorization");
            TextMessageTypeDictionary.Add("QL", "Quantity Limits");
            TextMessageTypeDictionary.Add("ST", "Step Therapy"); // Sometimes called Plan Based Coverage
            #endregion
        }

        #region Utility methods

        /// <summary>
        /// Compares the current values of configured fields in doc with the snapshot saved by the
        /// previous call. Field definitions come from listProductParameterXML at
        /// requiredFieldsPath. Each one gives Description (the key), Property, XPath, XAttribute
        /// and Required. The out value is a new &lt;Parameters&gt; snapshot for the next call.
        /// Precedence: SameRequest when no value is new or different, even if required data is
        /// missing; otherwise MissingData when a required value is empty; otherwise ChangedRequest.
        /// Example: the previous snapshot has a key with value "123" and doc now gives "124", with
        /// all required values present, so the result is ChangedRequest.
        /// </summary>
        internal static StatusEnum CheckChanges(XDocument doc, XDocument listProductParameterXML, string requiredFieldsPath, string previousParameters, out string parameters)
        {
            bool changed = false;
            bool requiredFieldsMissing = false;
            Dictionary<string, string> requiredFields = new Dictionary<string, string>();
            // A null or empty snapshot parses as an empty root. Every evaluated field then counts
            // as new, so the result cannot be SameRequest unless no definition has a Property.
            XDocument xParameters = XDocument.Parse(!string.IsNullOrEmpty(previousParameters) ? previousParameters : "<Parameters/>");
            IEnumerable<XElement> parameterElements = xParameters.XPathSelectElements("//Parameter");
            foreach (XElement element in parameterElements)
            {
                var key = XUtil.GetAttributeValue<string>(element, "Key", string.Empty);
                var value = XUtil.GetAttributeValue<string>(element, "Value", string.Empty);
                // Entries with an empty key are dropped and a repeated key keeps its first value.
                // Keys that no longer match any definition are ignored, so removing a field never
                // counts as a change.
                if (!string.IsNullOrEmpty(key) && !requiredFields.ContainsKey(key))
                {
                    requiredFields.Add(key, value);
                }
            }

            XDocument xrequiredFields = XDocument.Parse(@"<Parameters/>");
            // A null definitions document gives no definitions. changed stays false, the call
            // returns SameRequest and the snapshot is an empty root.
            parameterElements = listProductParameterXML?.XPathSelectElements(requiredFieldsPath) ?? Enumerable.Empty<XElement>();
            foreach (var element in parameterElements)
            {
                string description = XUtil.GetAttributeValue<string>(element, "Description", string.Empty);
                string property = XUtil.GetAttributeValue<string>(element, "Property", string.Empty);
                string path = XUtil.GetAttributeValue<string>(element, "XPath", string.Empty);
                string attribute = XUtil.GetAttributeValue<string>(element, "XAttribute", string.Empty);
                bool required = XUtil.GetAttributeValue<bool>(element, "Required", false);

                // A definition with an empty Property is skipped entirely: it is not read, not
                // compared and not written to the new snapshot.
                if (!string.IsNullOrEmpty(property))
                {
                    string value = string.Empty;
                    // XPathSelectElement takes the first match. When nothing matches, the value
                    // stays empty and counts as missing if the field is required.
                    XElement propertyElement = doc.XPathSelectElement(path);
                    if (propertyElement != null)
                    {
                        value = XUtil.GetAttributeValue<string>(propertyElement, attribute, string.Empty);
                    }
                    bool requiredFieldPresent = !string.IsNullOrEmpty(value);
                    if (!requiredFieldPresent && required == true)
                    {
                        requiredFieldsMissing = true;
                    }
                    // The comparison key is Description, not Property or XPath, so renaming a
                    // Description makes that field count as new and the request as changed.
                    if (!requiredFields.ContainsKey(description))
                    {
                        changed = true;
                    }
                    else
                    {
                        if (requiredFields[description] != value)
                        {
                            changed = true;
                        }
                    }
                    // Every evaluated field is written, even when empty. A value that is empty now
                    // and filled later then shows up as a change on the next call.
                    xrequiredFields.Root.Add(new XElement("Parameter",
                        new XAttribute("Key", description),
                        new XAttribute("Value", value)));
                }
            }

            // parameters is set before any return so the caller always gets a snapshot to store.
            parameters = xrequiredFields.ToString();
            // Order matters: an unchanged request returns SameRequest before the missing-data
            // check, so missing required data is reported only when something changed.
            if (!changed)
            {
                return StatusEnum.SameRequest;
            }
            if (requiredFieldsMissing)
            {
                return StatusEnum.MissingData;
            }
            return StatusEnum.ChangedRequest;
        }

        /// <summary>
        /// Validates message against seven schemas embedded in this assembly. Errors are collected
        /// through ValidationHandler_Error instead of being thrown, so one call gathers every
        /// error. Returns false when any error was recorded or the text is not well-formed XML. The
        /// resource names must match the embedded resources exactly: GetManifestResourceStream
        /// returns null for an unknown name, XmlReader.Create then throws, and only XmlException is
        /// caught here.
        /// </summary>
        protected bool Validate(string message, string namespaceURI)
        {
            try
            {
                // A fresh builder keeps messages from an earlier call out of this result.
                _xmlSchemaError = new StringBuilder();
                XmlReaderSettings settings = new XmlReaderSettings();

                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.ecl.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.datatypes.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.structures.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.specialized.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.pa-structures.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.script.xsd")), null));
                settings.Schemas.Add(XmlSchema.Read(XmlReader.Create(currentAssembly.GetManifestResourceStream("cyviRix.FrameworkBO.Util.Surescripts.Schema.RFS.transport.xsd")), null));
                // Without ValidationType.Schema the reader only checks well-formedness and the
                // schemas above are not applied.
                settings.ValidationType = ValidationType.Schema;
                // With a handler attached, schema errors are passed to the handler instead of
                // being raised as exceptions, so reading continues to the end of the message.
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationHandler_Error);
                // The document is loaded only to drive the validating reader; the result is not
                // used. Malformed XML raises XmlException, handled below.
                XDocument doc = XDocument.Load(XmlReader.Create(new StringReader(message), settings));
                // Any text in the builder means the handler reported at least one schema error.
                if (_xmlSchemaError.Length > 0)
                {
                    return false;
                }
            }
            catch (XmlException ex)
            {
                // The full exception text is kept in the builder so the caller can report why
                // parsing failed.
                _xmlSchemaError.AppendFormat("Validate XML Failure: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each schema message on its own line. When exception details are present it also
        /// appends the position, for example " line number: 12 position: 5".
        /// </summary>
        private void ValidationHandler_Error(object sender, ValidationEventArgs ex)
        { 
            // Protects against a builder set to null outside Validate, so a message is never
            // dropped.
            if (_xmlSchemaError == null)
            {
                _xmlSchemaError = new StringBuilder();
            }
            _xmlSchemaError.AppendLine(ex.Message);
            if (ex.Exception != null)
            {
                _xmlSchemaError.AppendFormat(" line number: {0} position: {1}\n", ex.Exception.LineNumber, ex.Exception.LinePosition);
            }
        }
        /// <summary>
        /// Null becomes an empty string, and any other value loses leading and trailing white
        /// space.
        /// </summary>
        protected string Clip(string s)
        {
            if (s == null) { return string.Empty; }
            return s.Trim();
        }

        /// <summary>
        /// Returns the input unchanged when it is null, empty, not numeric by isQuantityNumeric, or
        /// has more than two decimals after trimming. Otherwise it returns "$" plus the trimmed
        /// value padded to two decimals.
        /// </summary>
        protected string FormatDollarAmount(string amount)
        {
            if (string.IsNullOrEmpty(amount))
            {
                return amount;
            }
            if (!RelVisitMedication.isQuantityNumeric(amount, true))
            {
                return amount;
            }

            //Trim any leading or trailing zeros before putting these to the browser, so we'll be consistent with
            //the PRM client.
            string val = SIGDetail.SurescriptsNumericTrim(amount);            
            // A value without a decimal point gets no decimals added, so a trimmed "12" gives
            // "$12".
            if (val.Contains("."))
            {
                // Digits after the point. For "12.5", length 4 minus (2 + 1) gives 1, so the loop
                // below appends one zero and the result is "$12.50". For "3.125" it gives 3.
                int decPlaces = val.Length - (val.IndexOf('.') + 1);
                if (decPlaces > 2)
                {
                    // Returns the original untrimmed amount without "$" so precision is never cut
                    // off.
                    return amount;
                }

                for (int i = decPlaces; i < 2; i++)
                {
                    val += "0";
                }
            }

            return "$" + val;
        }
        #endregion

        #region MedicationPrescribed, AlternativeMedication, StepDrug Dictionaries

        /// <summary>
        /// Collects NCPDP IDs from the patient-specific pricing coverages of each requested
        /// medication and of its alternatives. A business name found in the response is cached at
        /// once. One query then fetches the MasterPharmacy rows for all new IDs, fills missing
        /// names, and builds a PharmacyDto for each one with an active ListPharmacy.
        /// SelectedPharmacy is set on the DTO whose pharmacy matches selectedPharmacy. A null
        /// response does nothing, and a disposed context skips the query, leaving only names from
        /// the response.
        /// </summary>
        protected void SetNCPDPDictionary(ObjectContext context, BenefitResponse benefitResponse, ListPharmacy selectedPharmacy)
        {
            if (benefitResponse == null) { return; }
            
            // Holds the IDs to query in this call, without duplicates. An ID already named in
            // NCPDPDictionary from an earlier call is not queried again, so it gets no new
            // PharmacyDictionary entry.
            List<string> ncpdpList = new List<string>();
            if (benefitResponse.MedicationRequestedInformation != null)
            {
                foreach (var medicationRequestedInformation in benefitResponse.MedicationRequestedInformation)
                {
                    if (medicationRequestedInformation.PatientSpecificPricingCoverages != null)
                    {
                        foreach (var psFormularyCoverage in medicationRequestedInformation.PatientSpecificPricingCoverages)
                        {
                            if (psFormularyCoverage.Pharmacy != null)
                            {
                                if (!string.IsNullOrEmpty(psFormularyCoverage.Pharmacy.Identification.NCPDPID))
                                {
                                    // An ID whose business name is empty is still queued, so the
                                    // database name can fill it.
                                    if (!ncpdpList.Contains(psFormularyCoverage.Pharmacy.Identification.NCPDPID) && !NCPDPDictionary.ContainsKey(psFormularyCoverage.Pharmacy.Identification.NCPDPID))
                                    {
                                        ncpdpList.Add(psFormularyCoverage.Pharmacy.Identification.NCPDPID);
                                        if (!string.IsNullOrEmpty(psFormularyCoverage.Pharmacy.BusinessName))
                                        {
                                            NCPDPDictionary.Add(psFormularyCoverage.Pharmacy.Identification.NCPDPID, psFormularyCoverage.Pharmacy.BusinessName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Alternatives go through the same checks and share the same list, so an ID
                    // seen under both is queried once.
                    if (medicationRequestedInformation.AlternativeMedicationInformation != null)
                    {
                        foreach (var alternativeMedication in medicationRequestedInformation.AlternativeMedicationInformation)
                        {
                            if (alternativeMedication.PatientSpecificPricingCoverages != null)
                            {
                                foreach (var psFormularyCoverage in alternativeMedication.PatientSpecificPricingCoverages)
                                {
                                    if (psFormularyCoverage.Pharmacy != null)
                                    {
                                        if (!string.IsNullOrEmpty(psFormularyCoverage.Pharmacy.Identification.NCPDPID))
                                        {
                                            if (!ncpdpList.Contains(psFormularyCoverage.Pharmacy.Identification.NCPDPID) && !NCPDPDictionary.ContainsKey(psFormularyCoverage.Pharmacy.Identification.NCPDPID))
                                            {
                                                ncpdpList.Add(psFormularyCoverage.Pharmacy.Identification.NCPDPID);
                                                if (!string.IsNullOrEmpty(psFormularyCoverage.Pharmacy.BusinessName))
                                                {
                                                    NCPDPDictionary.Add(psFormularyCoverage.Pharmacy.Identification.NCPDPID, psFormularyCoverage.Pharmacy.BusinessName);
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
            // IsDisposed is checked before locking, and an empty list means there is nothing to
            // fetch.
            if (!context.IsDisposed && ncpdpList.Count > 0)
            {
                // Locking on the context serialises this query with the other methods here that
                // lock the same context.
                lock (context)
                {
                    DynamicQualifier dynamicQualifier = new DynamicQualifier();
                    // Builds one OR of equality tests, PharmacyID = first ID OR PharmacyID =
                    // second ID and so on, so all pharmacies come back in one query.
                    dynamicQualifier.AppendMultipleOrCondition("PharmacyID", DynamicQualifier.ComparisonType.Equal, ncpdpList);
                    FetchSpecification<MasterPharmacy> mspecification = new FetchSpecification<MasterPharmacy>(context);
                    mspecification.Qualifier = dynamicQualifier.Qualifer;
                    mspecification.Spans = new string[] { "ListPharmacyMasterPharmacy", "PharmacyClearinghouse" };
                    IEntityObjectList<MasterPharmacy> mpharmacies = mspecification.GetObjects();
                    ListPharmacyFactory plookup = new ListPharmacyFactory(context);
                    foreach (var mpharmacy in mpharmacies)
                    {
                        // The database name only fills gaps; a business name taken from the
                        // response is kept.
                        if (!NCPDPDictionary.ContainsKey(mpharmacy.PharmacyID))
                        {
                            NCPDPDictionary.Add(mpharmacy.PharmacyID, mpharmacy.Name);
                        }
                        if (!PharmacyDictionary.ContainsKey(mpharmacy.PharmacyID))
                        {
                            // One extra query per master pharmacy. It takes the first active
                            // ListPharmacy linked to the master; a master with no active row gets
                            // a name but no PharmacyDictionary entry.
                            cyviRix.Prm.BusinessObject.ListPharmacy pharmacy = plookup.FindFirst("MasterPharmacyUid = {0} and Inactive = 0", mpharmacy.MasterPharmacyUid);
                            if (pharmacy != null)
                            {
                                // Phone is the first non-null of Phone1, Phone2 and Phone3, or
                                // null when all three are null. An empty MasterPharmacyUid means
                                // no master, so MasterPharmacy is null and IsMailOrder is false.
                                // Clearinghouse flags read false when there is no clearinghouse.
                                // ConfiguredForEPrescribing tests only the lowest bit of
                                // ServiceLevelCode: 3 gives 3 & 1 = 1, so true, and 2 gives 0, so
                                // false.
                                PharmacyDictionary.Add(mpharmacy.PharmacyID, new PharmacyDto()
                                {
                                    Id = pharmacy.PharmacyUid,
                                    Name = pharmacy.Name,
                                    Address = new AddressDto()
                                    {
                                        Address1 = pharmacy.Address.Address1,
                                        Address2 = pharmacy.Address.Address2,
                                        City = pharmacy.Address.City,
                                        State = pharmacy.Address.State,
                                        Zip = pharmacy.Address.Zip,
                                        Country = pharmacy.Address.Country
                                    },
                                    Phone = (pharmacy.Phone1 != null) ? new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone1.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone1.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone1.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone1.PhoneTypeUid
                                    } :
                                    (pharmacy.Phone2 != null) ? new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone2.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone2.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone2.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone2.PhoneTypeUid
                                    } :
                                    (pharmacy.Phone3 != null) ? new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone3.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone3.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone3.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone3.PhoneTypeUid
                                    } : null,
                                    Phone1 = (pharmacy.Phone1 == null) ? null : new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone1.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone1.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone1.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone1.PhoneTypeUid
                                    },
                                    Phone2 = (pharmacy.Phone2 == null) ? null : new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone2.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone2.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone2.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone2.PhoneTypeUid
                                    },
                                    Phone3 = (pharmacy.Phone3 == null) ? null : new PhoneNumberDto
                                    {
                                        PhoneNumber = pharmacy.Phone3.PhoneNumber,
                                        PhoneTypeId = pharmacy.Phone3.PhoneTypeUid,
                                        PhoneTypeName = pharmacy.Phone3.PhoneType,
                                        PhoneTypeNameUid = pharmacy.Phone3.PhoneTypeUid
                                    },
									IsMailOrder = pharmacy.MasterPharmacyUid != Guid.Empty ? pharmacy.MasterPharmacy.MailOrderEnabled : false,
                                    MasterPharmacy = (pharmacy.MasterPharmacyUid == Guid.Empty) ? null : new MasterPharmacyDto
                                    {
                                        Id = pharmacy.MasterPharmacyUid,
                                        Name = pharmacy.MasterPharmacy.Name,
                                        PharmacyClearinghouseUid = pharmacy.MasterPharmacy.PharmacyClearinghouseUid,
                                        ServiceLevelCode = pharmacy.MasterPharmacy.ServiceLevelCodeNull,
                                        IsFaxOnly = pharmacy.MasterPharmacy.IsFaxOnly,
                                        IsEpcsPharmacy = pharmacy.MasterPharmacy.IsEPCSPharmacy,
										PharmacyClearinghouseInactivateFaxOnly = pharmacy.MasterPharmacy.PharmacyClearinghouseUid != Guid.Empty ? pharmacy.MasterPharmacy.PharmacyClearinghouse.InactivateFaxOnly : false,
                                        PharmacyClearinghouseInactive = pharmacy.MasterPharmacy.PharmacyClearinghouseUid != Guid.Empty ? pharmacy.MasterPharmacy.PharmacyClearinghouse.Inactive : false,
                                        MailOrderEnabled = pharmacy.MasterPharmacy.MailOrderEnabled,
                                        Address = new AddressDto
                                        {
                                            Address1 = pharmacy.MasterPharmacy.Address.Address1,
                                            Address2 = pharmacy.MasterPharmacy.Address.Address2,
                                            City = pharmacy.MasterPharmacy.Address.City,
                                            State = pharmacy.MasterPharmacy.Address.State,
                                            Zip = pharmacy.MasterPharmacy.Address.Zip,
                                            Country = pharmacy.MasterPharmacy.Address.Country
                                        },
                                        Inactive = pharmacy.MasterPharmacy.Inactive,
                                        ConfiguredForEPrescribing = ((pharmacy.MasterPharmacy.ServiceLevelCode & 1) == 1),
                                        PharmacyClearinghouse = (pharmacy.MasterPharmacy.PharmacyClearinghouseUid == Guid.Empty) ? null : new PharmacyClearinghouseDto
                                        {
                                            Id = pharmacy.MasterPharmacy.PharmacyClearinghouseUid,
                                            Name = pharmacy.MasterPharmacy.PharmacyClearinghouse.Name,
                                            TestMode = pharmacy.MasterPharmacy.PharmacyClearinghouse.TestMode,
                                            Inactive = pharmacy.MasterPharmacy.PharmacyClearinghouse.Inactive,
                                            AssemblyQualifiedName = pharmacy.MasterPharmacy.PharmacyClearinghouse.AssemblyQualifiedName,
                                            ExternalId = pharmacy.MasterPharmacy.PharmacyClearinghouse.ExternalID
                                        },
                                        NPI = pharmacy.MasterPharmacy.NPI,
                                        Phone1 = (pharmacy.MasterPharmacy.Phone1 == null) ? null : new PhoneNumberDto
                                        {
                                            PhoneNumber = pharmacy.MasterPharmacy.Phone1.PhoneNumber,
                                            PhoneTypeId = pharmacy.MasterPharmacy.Phone1.PhoneTypeUid,
                                            PhoneTypeName = pharmacy.MasterPharmacy.Phone1.PhoneType,
                                            PhoneTypeNameUid = pharmacy.MasterPharmacy.Phone1.PhoneTypeUid
                                        },
                                        Phone2 = (pharmacy.MasterPharmacy.Phone2 == null) ? null : new PhoneNumberDto
                                        {
                                            PhoneNumber = pharmacy.MasterPharmacy.Phone2.PhoneNumber,
                                            PhoneTypeId = pharmacy.MasterPharmacy.Phone2.PhoneTypeUid,
                                            PhoneTypeName = pharmacy.MasterPharmacy.Phone2.PhoneType,
                                            PhoneTypeNameUid = pharmacy.MasterPharmacy.Phone2.PhoneTypeUid
                                        },
                                        Phone3 = (pharmacy.MasterPharmacy.Phone3 == null) ? null : new PhoneNumberDto
                                        {
                                            PhoneNumber = pharmacy.MasterPharmacy.Phone3.PhoneNumber,
                                            PhoneTypeId = pharmacy.MasterPharmacy.Phone3.PhoneTypeUid,
                                            PhoneTypeName = pharmacy.MasterPharmacy.Phone3.PhoneType,
                                            PhoneTypeNameUid = pharmacy.MasterPharmacy.Phone3.PhoneTypeUid
                                        },
                                        Email = pharmacy.MasterPharmacy.Email
                                    },
                                    PharmacyId = pharmacy.PharmacyUid,
                                    SelectedPharmacy = selectedPharmacy != null && selectedPharmacy.PharmacyUid == pharmacy.PharmacyUid,
                                    Inactive = pharmacy.Inactive
                                });
                            }
                        }
                    }
                }
            }
        }
   
        /// <summary>
        /// Collects product codes from each requested medication, its step drugs, each alternative
        /// and the alternatives' step drugs. Codes are taken whatever their qualifier and turned
        /// into 11-digit form. One query on fdb_packageddrug maps each code to its medid. The
        /// GetMedId overloads and DrugPreFetch depend on this, so it must run first for the same
        /// response. A null response does nothing.
        /// </summary>
        protected void SetNDCDictionary(ObjectContext context, BenefitResponse benefitResponse)
        {
            if (benefitResponse == null) { return; }

            // Removes duplicates within this call only. Codes already cached are queried again,
            // and the guarded Add below keeps their old medid.
            List<string> ndcList = new List<string>();
            if (benefitResponse.MedicationRequestedInformation != null)
            {
                foreach (var medicationRequestedInformation in benefitResponse.MedicationRequestedInformation)
                {
                    if (medicationRequestedInformation.MedicationRequested != null)
                    {
                        if (medicationRequestedInformation.MedicationRequested.DrugCoded != null)
                        {
                            if (medicationRequestedInformation.MedicationRequested.DrugCoded.ProductCode != null)
                            {
                                if (!string.IsNullOrEmpty(medicationRequestedInformation.MedicationRequested.DrugCoded.ProductCode.Code))
                                {
                                    // Converting before the duplicate check makes the dashed and
                                    // undashed forms of one code count as the same code.
                                    string ndc = ConvertNDC2PMID(medicationRequestedInformation.MedicationRequested.DrugCoded.ProductCode.Code);
                                    if (!ndcList.Contains(ndc))
                                    {
                                        ndcList.Add(ndc);
                                    }
                                }
                            }
                        }
                    }
                    // Step drugs named in the requested medication's coverage factors also need a
                    // medid for later lookups.
                    if (medicationRequestedInformation.RepresentativeFormularyCoverage != null)
                    {
                        if (medicationRequestedInformation.RepresentativeFormularyCoverage.FormularyAndCoverage != null)
                        {
                            if (medicationRequestedInformation.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors != null)
                            {
                                if (medicationRequestedInformation.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors.StepDrug != null)
                                {
                                    foreach (var stepDrug in medicationRequestedInformation.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors.StepDrug)
                                    {
                                        if (stepDrug.StepDrugCoded != null)
                                        {
                                            if (stepDrug.StepDrugCoded.ProductCode != null)
                                            {
                                                if (!string.IsNullOrEmpty(stepDrug.StepDrugCoded.ProductCode.Code))
                                                {
                                                    string ndc = ConvertNDC2PMID(stepDrug.StepDrugCoded.ProductCode.Code);
                                                    if (!ndcList.Contains(ndc))
                                                    {
                                                        ndcList.Add(ndc);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each alternative contributes its own code and its own step drugs, as with
                    // the requested medication.
                    if (medicationRequestedInformation.AlternativeMedicationInformation != null)
                    {
                        foreach (var alternativeMedication in medicationRequestedInformation.AlternativeMedicationInformation)
                        {
                            if (alternativeMedication.AlternativeMedication != null)
                            {
                                if (alternativeMedication.AlternativeMedication.DrugCoded != null)
                                {
                                    if (alternativeMedication.AlternativeMedication.DrugCoded.ProductCode != null)
                                    {
                                        if (!string.IsNullOrEmpty(alternativeMedication.AlternativeMedication.DrugCoded.ProductCode.Code))
                                        {
                                            string ndc = ConvertNDC2PMID(alternativeMedication.AlternativeMedication.DrugCoded.ProductCode.Code);
                                            if (!ndcList.Contains(ndc))
                                            {
                                                ndcList.Add(ndc);
                                            }
                                        }
                                    }
                                }
                            }
                            if (alternativeMedication.RepresentativeFormularyCoverage != null)
                            {
                                if (alternativeMedication.RepresentativeFormularyCoverage.FormularyAndCoverage != null)
                                {
                                    if (alternativeMedication.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors != null)
                                    {
                                        if (alternativeMedication.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors.StepDrug != null)
                                        {
                                            foreach (var stepDrug in alternativeMedication.RepresentativeFormularyCoverage.FormularyAndCoverage.CoverageFactors.StepDrug)
                                            {
                                                if (stepDrug.StepDrugCoded != null)
                                                {
                                                    if (stepDrug.StepDrugCoded.ProductCode != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(stepDrug.StepDrugCoded.ProductCode.Code))
                                                        {
                                                            string ndc = ConvertNDC2PMID(stepDrug.StepDrugCoded.ProductCode.Code);
                                                            if (!ndcList.Contains(ndc))
                                                            {
                                                                ndcList.Add(ndc);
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
                    }
                }
            }

            // The count check comes first, so an empty list never touches the context.
            if (ndcList.Count > 0 && !context.IsDisposed)
            {
                lock (context)
                {
                    DynamicQualifier dynamicQualifier = new DynamicQualifier();
                    // One OR of equality tests on pmid covers every collected code in one query.
                    dynamicQualifier.AppendMultipleOrCondition("pmid", DynamicQualifier.ComparisonType.Equal, ndcList);
                    FetchSpecification<fdb_packageddrug> specification = new FetchSpecification<fdb_packageddrug>(context);
                    specification.Qualifier = dynamicQualifier.Qualifer;
                    IEntityObjectList<fdb_packageddrug> packagedDrugs = specification.GetObjects();
                    foreach (var packagedDrug in packagedDrugs)
                    {
                        // If a code returns more than one row, the first medid read is kept.
                        if (!NDCDictionary.ContainsKey(packagedDrug.pmid))
                        {
                            NDCDictionary.Add(packagedDrug.pmid, packagedDrug.medid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes dashes and left-pads with zeros to 11 characters. Example: "1234-5678-90"
        /// becomes "1234567890" (10 characters), then "01234567890". Null or empty input gives an
        /// empty string.
        /// </summary>
        protected string ConvertNDC2PMID(string ndc)
        {
            if (string.IsNullOrEmpty(ndc)) { return string.Empty; }

            // Remove the dashes and restore the leading "0"s that were stripped to make PMID
            ndc = ndc.Replace("-", "");
            // Only pads: a code already 11 characters or longer is returned as it is, without
            // truncation.
            while (ndc.Length < 11)
            {
                ndc = "0" + ndc;
            }

            return ndc;
        }
       
        /// <summary>
        /// Runs the named fetch "LoadViewFindDispensableRFS" with the codes joined by commas and
        /// caches one DrugDto per returned NDC; the first row for an NDC wins. It takes no lock,
        /// and DrugPreFetch calls it while holding the context lock. The keys are the NDC values
        /// the view returns, so DrugPreFetch finds them only when they match the padded 11-digit
        /// form.
        /// </summary>
        private void retrieveDispensableNDC(ObjectContext context, List<string> ndcList)
        {
            ViewFindDispensableFactory vfd_f = new ViewFindDispensableFactory(context);
            IEntityObjectList<ViewFindDispensable> vfd_list = vfd_f.FetchEntityList("LoadViewFindDispensableRFS", "@ndclist", string.Join(",", ndcList.ToArray()));

            foreach (var vfd in vfd_list)
            {
                if (!string.IsNullOrEmpty(vfd.NDC))
                {
                    if (!DrugDictionary.ContainsKey(vfd.NDC))
                    {
                        // Unit name and id are derived from the dose form; the unit of measure is
                        // also derived from the dose form, below.
                        ViewFindDispensable.UnitDto unit = ViewFindDispensable.GetUnit(vfd.DoseForm);
                        // Rmid becomes 0 when the view has no value; other nullable fields keep
                        // their null form.
                        DrugDictionary.Add(vfd.NDC, new DrugDto()
                        {
                            DrugId = vfd.DispensableUid,
                            MedId = vfd.MEDID,
                            Name = vfd.DrugName,
                            ClassId = vfd.ClassIDNull,
                            Class = vfd.ClassDescription,
                            Ndc = vfd.NDC,
                            DrugTypeDescription = vfd.DrugTypeDesc,
                            EPrescribeIndicator = ViewFindDispensable.EPrescribeIndicator(vfd.DrugTypeDesc),
                            AKAIndicator = ViewFindDispensable.AKAIndicator(vfd.DrugTypeDesc),
                            RouteDescription = vfd.Route,
                            UnitId = unit.Uid,
                            UnitName = unit.Name,
                            UnitOfMeasureId = ViewFindDispensable.GetUnitOfMeasure(vfd.DoseForm),
                            Description = vfd.DescDisplay,
                            Strength = vfd.Strength,
                            StrengthUnits = vfd.StrengthUnits,
                            GcnSeqNo = vfd.GCNSeqNoNull,
                            Hicl = vfd.HICLNull,
                            Rmid = vfd.RMIDNull != null ? vfd.RMID : 0,
                            FederalDeaClassCode = vfd.FederalDEAClassCode,
                            MnId = vfd.MNIDNull,
                            RxNormCode = vfd.RXNORMCode,
                            RxNormQualifier = vfd.RXNORMQualifier
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns cached drug details for a product code. On a cache miss it acts only if the code
        /// is in NDCDictionary. It then fetches every NDCDictionary code not yet in DrugDictionary
        /// in one batch, retries each missed code alone, and stores null for any still missing.
        /// Example: NDCDictionary holds A, B and C, DrugDictionary holds A, and B is requested: B
        /// and C are fetched together; if C is missing it is fetched alone, and if still missing it
        /// is stored as null. Codes absent from NDCDictionary return null and are not cached.
        /// </summary>
        public DrugDto DrugPreFetch(ObjectContext context, string ndc)
        {
            ndc = ConvertNDC2PMID(ndc);
            // The lock covers both the cache checks and the queries, so two threads cannot add the
            // same key at once.
            lock (context)
            {

                // A cached null also returns here, so codes that found nothing are not queried
                // again.
                if (DrugDictionary.ContainsKey(ndc))
                {
                    return DrugDictionary[ndc];
                }
                else
                {
                    if (NDCDictionary.ContainsKey(ndc))
                    {
                        // Every pending code is fetched now, not just the requested one, so later
                        // calls for other codes from the same response hit the cache.
                        List<string> ndcList = new List<string>();
                        foreach (string pmid in NDCDictionary.Keys)
                        {
                            if (!DrugDictionary.ContainsKey(pmid))
                            {
                                ndcList.Add(pmid);
                            }
                        }
                        if (ndcList.Count > 0)
                        {
                            retrieveDispensableNDC(context, ndcList);
                            foreach (string pmid in ndcList)
                            {
                                if (!DrugDictionary.ContainsKey(pmid))
                                {
                                    // Each code the batch did not return gets one more fetch of
                                    // its own.
                                    retrieveDispensableNDC(context, new List<string>() { pmid });
                                }

                                if (!DrugDictionary.ContainsKey(pmid))
                                {
                                    // Mark as None so we don't retry
                                    DrugDictionary.Add(pmid, null);
                                }
                            }
                        }

                        if (!DrugDictionary.ContainsKey(ndc))
                        {
                            // Mark as None so we don't retry
                            DrugDictionary.Add(ndc, null);
                        }

                    }
                }
            }
            // Unknown codes return null; the read happens after the lock is released.
            return DrugDictionary.ContainsKey(ndc) ? DrugDictionary[ndc] : null;
        }

        /// <summary>
        /// Returns null when the coded drug, its product code or the code text is missing. The code
        /// is passed on whatever its qualifier.
        /// </summary>
        protected string DrugTypeDesc(ObjectContext context, DrugCoded1 drugCoded)
        {
            if (drugCoded == null) { return null; }
            if (drugCoded.ProductCode == null) { return null; }
            if (string.IsNullOrEmpty(drugCoded.ProductCode.Code)) { return null; }
            return DrugTypeDesc(context, drugCoded.ProductCode.Code);
        }

        /// <summary>
        /// Same null checks as DrugTypeDesc; the class comes from the cached drug details.
        /// </summary>
        protected string DrugClass(ObjectContext context, DrugCoded1 drugCoded)
        {
            if (drugCoded == null) { return null; }
            if (drugCoded.ProductCode == null) { return null; }
            if (string.IsNullOrEmpty(drugCoded.ProductCode.Code)) { return null; }
            return DrugClass(context, drugCoded.ProductCode.Code);
        }

        /// <summary>
        /// Null when the drug is unknown, including codes not loaded into NDCDictionary.
        /// </summary>
        protected string DrugTypeDesc(ObjectContext context, string ndc)
        {
            var drug = DrugPreFetch(context, ndc);
            return (drug != null) ? drug.DrugTypeDescription : null;
        }

        /// <summary>
        /// Null when the drug is unknown, otherwise the class description from the view.
        /// </summary>
        protected string DrugClass(ObjectContext context, string ndc)
        {
            var drug = DrugPreFetch(context, ndc);
            return (drug != null) ? drug.Class : null;
        }
        /// <summary>
        /// Runs the command "GetRFSTherapeuticAlternatives" for medid and returns its scalar result
        /// as a string. With substituteOnly false the flag parameter is omitted, not sent as 0, so
        /// the command's own default applies. A result that is not a string, such as no row or a
        /// database null, gives null.
        /// </summary>
        protected string TherapeuticAlternativeNDCList(ObjectContext context, int medid, bool substituteOnly = false)
        {
            lock (context)
            {
                DbObjectContextCommand cmd = new DbObjectContextCommand("GetRFSTherapeuticAlternatives");
                cmd.AddParameter("@medid", medid);
                if (substituteOnly)
                {
                    // Sent as 1 only when substitutes alone are requested.
                    cmd.AddParameter("@substituteOnly", 1);
                }
                object val = context.ExecuteScalar(cmd);
                return val as string;
            }
        }
        #endregion

        #region
        /// <summary>
        /// First medication marked Selected, in array order. Null when the array is null or none is
        /// marked.
        /// </summary>
        private static T SelectedMedication<T>(T[] meds) where T : class, CyviRixtionAlternative
        {
            if (meds == null) { return default(T); }
            return meds.FirstOrDefault(m => m.MedicationAlternativeType == MedicationAlternativeTypeEnum.Selected);
        }

        /// <summary>
        /// First medication marked Substitute or GenericSubstitute, whichever comes first in the
        /// array; null if none.
        /// </summary>
        private static T SubstituteMedication<T>(T[] meds) where T : class, CyviRixtionAlternative
        {
            if (meds == null) { return default(T); }
            return meds.FirstOrDefault(m => m.MedicationAlternativeType == MedicationAlternativeTypeEnum.Substitute
                                                                       || m.MedicationAlternativeType == MedicationAlternativeTypeEnum.GenericSubstitute);
        }

        /// <summary>
        /// Returns null when the response or its list is null, otherwise the selected RFS
        /// medication.
        /// </summary>
        public static AppService.Core.Models.Surescripts.RFS.MedicationDto GetSelectedMedication(AppService.Core.Models.Surescripts.RFS.ResponseDto responseRFS)
        {
            if (responseRFS?.Medications == null)  return null;
            return SelectedMedication(responseRFS.Medications);
        }

        /// <summary>
        /// Same rule for a PMBC response.
        /// </summary>
        public static AppService.Core.Models.Surescripts.PMBC.MedicationDto GetSelectedMedication(AppService.Core.Models.Surescripts.PMBC.ResponseDto responsePMBC)
        {
            if (responsePMBC?.Medications == null) return null;
            return SelectedMedication(responsePMBC.Medications);
        }

        /// <summary>
        /// Returns null when the response or its list is null, otherwise the first RFS substitute.
        /// </summary>
        public static AppService.Core.Models.Surescripts.RFS.MedicationDto GetSubstituteMedication(AppService.Core.Models.Surescripts.RFS.ResponseDto responseRFS)
        {
            if (responseRFS?.Medications == null) return null;
            return SubstituteMedication(responseRFS.Medications);
        }
        /// <summary>
        /// Same rule for a PMBC response.
        /// </summary>
        public static AppService.Core.Models.Surescripts.PMBC.MedicationDto GetSubstituteMedication(AppService.Core.Models.Surescripts.PMBC.ResponseDto responsePMBC)
        {
            if (responsePMBC?.Medications == null) return null;
            return SubstituteMedication(responsePMBC.Medications);
        }

        /// <summary>
        /// DAW returns the selected medication, and so does a response that does not prefer a
        /// substitute. Otherwise the substitute is returned, or the selected one when there is no
        /// substitute. Example: DAW false and substitute preferred, but no substitute listed, gives
        /// the selected medication.
        /// </summary>
        public static AppService.Core.Models.Surescripts.RFS.MedicationDto GetDisplayMedication(AppService.Core.Models.Surescripts.RFS.ResponseDto ResponseRFS, bool DAW)
        {
            if (ResponseRFS?.Medications == null) { return null; }

            var med_Selected = GetSelectedMedication(ResponseRFS);
            if (DAW) return med_Selected;
            if (!ResponseRFS.IsSubstitutePreferred) return med_Selected;

            var med_Substitute = GetSubstituteMedication(ResponseRFS);
            return med_Substitute != null ? med_Substitute : med_Selected;
        }

        /// <summary>
        /// Medications always come from the PMBC response. The substitute preference comes from the
        /// RFS response only when it is present and HasFormulary is true; otherwise the PMBC flag
        /// is used. Example: RFS given but HasFormulary null, so the PMBC flag decides.
        /// </summary>
        public static AppService.Core.Models.Surescripts.PMBC.MedicationDto GetDisplayMedication(AppService.Core.Models.Surescripts.PMBC.ResponseDto ResponsePMBC, 
            AppService.Core.Models.Surescripts.RFS.ResponseDto ResponseRFS, bool DAW)
        {
            if (ResponsePMBC?.Medications == null) { return null; }

            bool isSubstitutePreferred = (ResponseRFS != null) && (ResponseRFS.HasFormulary.HasValue && ResponseRFS.HasFormulary.Value) ?
                ResponseRFS.IsSubstitutePreferred : ResponsePMBC.IsSubstitutePreferred;

            var med_Selected = GetSelectedMedication(ResponsePMBC);
            if (DAW) return med_Selected;
            if (!isSubstitutePreferred) return med_Selected;

            var med_Substitute = GetSubstituteMedication(ResponsePMBC);
            return med_Substitute != null ? med_Substitute : med_Selected;
        }
        #endregion

        /// <summary>
        /// Removes "On-Formulary/" and "Level " anywhere in the text. "On-Formulary/Preferred Level
        /// 2" becomes "Preferred 2", and "On-Formulary/Non-Preferred" becomes "Formulary". Null,
        /// empty and other text such as "Not Formulary" pass through unchanged.
        /// </summary>
        public static string ConvertFormularyStatusTerse(string formularyStatus)
        {
            if (string.IsNullOrEmpty(formularyStatus)) { return formularyStatus; }
            formularyStatus = formularyStatus.Replace("On-Formulary/", "").Replace("Level ", "");
            if (formularyStatus == "Non-Preferred") return "Formulary";
            if (formularyStatus == "Preferred 1") return "Preferred 1";
            return formularyStatus;
        }
        /// <summary>
        /// Shortens a copay description to its first amount, percent or tier, followed by " ...".
        /// Each later pattern that matches replaces an earlier capture. Output priority: amount and
        /// percent together, then amount alone, then percent alone, then tier. If nothing matches,
        /// the input comes back unchanged. Any exception, such as a null copay reaching
        /// Regex.Match, returns an empty string.
        /// </summary>
        public static string ConvertCopayTerse(string copay)
        {
            // try to extract the top line of the patient copay?
            try
            {
                string copayAmount = string.Empty;
                string copayPercent = string.Empty;
                string copayTier = string.Empty;
                string prefixDollarPercent = string.Empty;
                // Only a text that starts with "$" matches. "$97.00, 25% per 14.00 Day Supply,
                // $24.25" captures "97.00", and because the percent is not at the start, the
                // result is "$97.00 ...".
                Match match = Regex.Match(copay, @"^[$]([0-9.]+).*");
                if (match.Success)
                {
                    // $97.00, 25% per 14.00 Day Supply, $24.25
                    copayAmount = match.Groups[1].ToString();
                }
                // An amount after "+ " overrides a leading one; the greedy ".*" takes the last "+
                // $" in the text.
                match = Regex.Match(copay, @"^.*[+] [$]([0-9.]+).*");
                if (match.Success)
                {
                    // Best $267.37/calendar year, No Copay Year + $267.37/calendar year deductible
                    copayAmount = match.Groups[1].ToString();
                }
                // The percent must start the text: "20%, $50 min/$200 max per Day Supply" captures
                // "20" and, with no leading "$", gives "20% ...".
                match = Regex.Match(copay, @"^([0-9.]+)%.*");
                if (match.Success)
                {
                    // 25% per Day Supply, $40.00 maximum per 100.00 Day Supply
                    copayPercent = match.Groups[1].ToString();
                }
                // A percent after "+ " overrides a leading one, again taking the last occurrence.
                match = Regex.Match(copay, @"^.*[+] ([0-9.]+)%.*");
                if (match.Success)
                {
                    // Express Scripts Value Plan, 0% plus Excludes LTC + 20% deductible (Due to the following: Brand Drug Plan Benefit Agreement.)
                    // Express Scripts Value Plan MedicareBlue PPO (PDP), 0% plus Excludes LTC + 30% deductible (Due to the following: Brand Drug Plan Benefit Agreement.)
                    copayPercent = match.Groups[1].ToString();
                }
                // Tier must start the text: "Tier 1 of 5" captures "1".
                match = Regex.Match(copay, @"^Tier ([0-9.]+).*");
                if (match.Success)
                {
                    // Tier 1 of 5
                    copayTier = match.Groups[1].ToString();
                }
                // A tier after ", " anywhere in the text, such as "Specialty, Tier 5 of 5",
                // captures "5".
                match = Regex.Match(copay, @"^.*, Tier ([0-9.]+).*");
                if (match.Success)
                {
                    // Specialty, Tier 5 of 5
                    copayTier = match.Groups[1].ToString();
                }

                if (copayAmount != null && copayPercent != null)
                {
                    // F puts the amount first, for text that starts "$amount, ". P puts the
                    // percent first. Example: "25% ... + $10 ..." gives "25%, $10 ...", and "$5,
                    // ... + 20% ..." gives "$5, 20% ...".
                    match = Regex.Match(copay, @"^[$]([0-9.]+), .*");
                    if (match.Success)
                    {
                        // $97.00, 25% per Day Supply
                        prefixDollarPercent = "F" ;
                    }
                    else
                    {
                        // 20%, $50 min/$200 max per Day Supply
                        prefixDollarPercent = "P";
                    }
                }

                if (!string.IsNullOrEmpty(copayAmount) && !string.IsNullOrEmpty(copayPercent))
                {
                    if (prefixDollarPercent == "F")
                        copay = "$" + copayAmount + ", " + copayPercent + "% ...";
                    else
                        copay = copayPercent + "%, $" + copayAmount + " ...";
                }
                else if (!string.IsNullOrEmpty(copayAmount))
                {
                    copay = "$" + copayAmount + " ...";
                }
                else if (!string.IsNullOrEmpty(copayPercent))
                {
                    copay = copayPercent + "% ...";
                }
                else if (!string.IsNullOrEmpty(copayTier))
                {
                    // Adds the tier count when the text has " of N"; the greedy match takes the
                    // last one. "Tier 1 of 5" gives "Tier 1 of 5 ...".
                    match = Regex.Match(copay, @".* of ([0-9.]+).*");
                    if (match.Success)
                    {
                        // Cost Sharing Schedule, 0% plus Fill Qty Limit <= 30 Day Supply + Tier 1 of 5 Does Not Accumulate to Deductible
                        // Cost Sharing Schedule MedicareBlue PPO (PDP), 0% plus Fill Qty Limit <= 30 Day Supply + Tier 1 of 5 Does Not Accumulate to Deductible
                        copay = "Tier " + copayTier + " of " + match.Groups[1].ToString() + " ...";
                    }
                    else
                    {
                        copay = "Tier " + copayTier + " ...";
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
            return copay;
        }

        /// <summary>
        /// Builds one display string per stored coverage row for the eligibility's coverage
        /// organisation and medid. Each string is the type label followed by detail for its type.
        /// An empty array is returned when _pex is null or has no coverage organisation. Rows with
        /// an empty CoverageListType are skipped. Types with no branch below, such as PA, give only
        /// their label; a type missing from the label table gives an empty string.
        /// </summary>
        public static string[] GetOldCoverageFactors(PatienteRxEligibility _pex, int medId)
        {
            List<string> codes = new List<string>();
            if (_pex != null && _pex.FormularyCoverageOrgUid != Guid.Empty)
            {
                // The factory works on the eligibility's own context, which the step-drug lookup
                // below also locks.
                FormularyCoverageNDCFactory _factory = new FormularyCoverageNDCFactory(_pex.Context);
                var formularyCoverages = _factory.Find("FormularyCoverageOrgUid = {0} and medid = {1}", _pex.FormularyCoverageOrgUid, medId);
                // AL lists min and max ages, with D read as Days and Y as Years. Example: AgeMin
                // "18" with "Y" gives "Age Limit:  Min: 18 Years". QL shows the maximum (DL adds "
                // $" in front; DS, FL or QY add a unit word), the period template and any start or
                // end date. Example: QY, max "30", DY, units "30" gives "Quantity Limit: 30
                // Quantity 30 Days". SM shows the step order and count, the packaged drug
                // description (one query per row), the diagnosis and the class ids. TM shows its
                // type label and long and short text. RD adds an anchor with an HTML-encoded URL
                // only when ResourceLinkType has a label.
                codes.AddRange(formularyCoverages.Cast<FormularyCoverageNDC>().Where(x => !string.IsNullOrEmpty(x.CoverageListType)).Select(x =>
                    string.Format("{0}{1}{2}{3}{4}{5}",
                    FormularyCoverageDictionary.ContainsKey(x.CoverageListType) ? FormularyCoverageDictionary[x.CoverageListType] : string.Empty,
                    (x.CoverageListType == "AL") && (!string.IsNullOrEmpty(x.AgeMinQualifier) || !string.IsNullOrEmpty(x.AgeMaxQualifier)) ?
                        string.Format(": {0}{1}",
                            !string.IsNullOrEmpty(x.AgeMinQualifier) && !string.IsNullOrEmpty(x.AgeMin) ?
                            string.Format(" Min: {0}{1}", x.AgeMin, (x.AgeMinQualifier == "D") ? " Days" : (x.AgeMinQualifier == "Y") ? " Years" : string.Empty) : string.Empty, 
                            !string.IsNullOrEmpty(x.AgeMaxQualifier) && !string.IsNullOrEmpty(x.AgeMax) ?
                            string.Format(" Max: {0}{1}", x.AgeMax, (x.AgeMaxQualifier == "D") ? " Days" : (x.AgeMaxQualifier == "Y") ? " Years" : string.Empty) : string.Empty) : string.Empty,
                    (x.CoverageListType == "QL") ?
                        string.Format(": {0}{1}{2}{3}",
                        (!string.IsNullOrEmpty(x.QuantityMaxQualifier) && !string.IsNullOrEmpty(x.QuantityMax)) ?
                        string.Format("{0}{1}{2}",
                            (x.QuantityMaxQualifier == "DL") ? " $" : string.Empty,
                            x.QuantityMax,
                            (x.QuantityMaxQualifier == "DS") ? " Days Supply " : (x.QuantityMaxQualifier == "FL") ? " Fills " : (x.QuantityMaxQualifier == "QY") ? " Quantity " : string.Empty) :
                        string.Empty,
                        (!string.IsNullOrEmpty(x.QuantityTimePeriod) && QuantityTimePeriodDictionary.ContainsKey(x.QuantityTimePeriod)) ?
                            string.Format(QuantityTimePeriodDictionary[x.QuantityTimePeriod], x.QuantityUnits) : string.Empty,
                        (x.QuantityStartDateNull != null) ? string.Format(" Start: {0}", x.QuantityStartDate.ToShortDateString()) : string.Empty,
                        (x.QuantityEndDateNull != null) ? string.Format(" End: {0}", x.QuantityEndDate.ToShortDateString()) : string.Empty) : string.Empty,
                    (x.CoverageListType == "SM") ?
                        string.Format(": Step {0}{1}{2}{3}{4}{5}",
                            x.StepOrder, 
                            (x.StepNumberOfDrugsToTryNull != null) ? string.Format(" of {0}", x.StepNumberOfDrugsToTry) : string.Empty, 
                            GetPackagedDrugDescription(_pex.Context, x.StepNDC),
                            (!string.IsNullOrEmpty(x.StepDiagnosisQualifier)) ? 
                                string.Format("{0}{1}",
                                    StepDiagnosisCodeDictionary.ContainsKey(x.StepDiagnosisQualifier) ? string.Format(" {0}", StepDiagnosisCodeDictionary[x.StepDiagnosisQualifier]) : string.Empty,
                                    string.Format(" Diagnosis Code: {0}", x.StepDiagnosisCode)) : string.Empty,
                            (!string.IsNullOrEmpty(x.StepClassID)) ? string.Format(" Class: {0}", x.StepClassID) : string.Empty,
                            (!string.IsNullOrEmpty(x.StepSubClassID)) ? string.Format(" Class: {0}", x.StepSubClassID) : string.Empty) : string.Empty,
                    (x.CoverageListType == "TM" && (!string.IsNullOrEmpty(x.TextMessageLong) || !string.IsNullOrEmpty(x.TextMessageShort))) ?
                        string.Format("{0}{1}{2}",
                        TextMessageTypeDictionary.ContainsKey(x.TextMessageType) ? string.Format("{0}", TextMessageTypeDictionary[x.TextMessageType]) : string.Empty,
                        !string.IsNullOrEmpty(x.TextMessageLong) ? string.Format(" Long: {0}", x.TextMessageLong) : string.Empty,
                        !string.IsNullOrEmpty(x.TextMessageShort) ? string.Format(" Short: {0}", x.TextMessageShort) : string.Empty) : string.Empty,
                    (x.CoverageListType == "RD" && !string.IsNullOrEmpty(x.URL)) ?
                        string.Format("Resource Link - Drug Specific{0}",
                        TextMessageTypeDictionary.ContainsKey(x.ResourceLinkType) ? string.Format(" <a href='{0}' target='Resource'>{1}</a>", System.Net.WebUtility.HtmlEncode(x.URL), TextMessageTypeDictionary[x.ResourceLinkType]) : string.Empty) : string.Empty
                )
                ));
            }
            // Strings come back in the order the factory returned the rows.
            return codes.ToArray();
        }
        /// <summary>
        /// Looks up the step drug by pmid exactly as stored, without ConvertNDC2PMID. Returns its
        /// display description, or an empty string when there is no row or no description.
        /// </summary>
        private static string GetPackagedDrugDescription(ObjectContext context, string stepNDC)
        {
            lock (context)
            {
                fdb_packageddrugFactory fdb_pdf = new fdb_packageddrugFactory(context);
                fdb_packageddrug pdd = fdb_pdf.FindFirst("pmid = {0}", stepNDC);
                return (pdd != null && !string.IsNullOrEmpty(pdd.descdisplay)) ? pdd.descdisplay : string.Empty;
            }
        }
        #region Parsing shortcuts
        // shortcuts for parsing
        protected int GetMedId(DrugCoded1 drugCoded)
        {
            // 0 is the "not found" result for every failure below.
            int medId = 0;

            if (drugCoded != null)
            {
                if (drugCoded.ProductCode != null)
                {
                    // Only codes qualified as ND are looked up; any other qualifier gives 0.
                    if (drugCoded.ProductCode.Qualifier == ProductQualifiersCodeExtended.ND.ToString())
                    {
                        if (!string.IsNullOrEmpty(drugCoded.ProductCode.Code))
                        {
                            // The code is padded to 11 digits the same way SetNDCDictionary stored
                            // it, so both dashed and undashed forms match.
                            if (NDCDictionary.ContainsKey(ConvertNDC2PMID(drugCoded.ProductCode.Code)))
                            {
                                medId = NDCDictionary[ConvertNDC2PMID(drugCoded.ProductCode.Code)];
                            }
                        }
                    }
                }
            }

            return medId;
        }
        /// <summary>
        /// Returns 0 when any level is missing or the code is not cached. Unlike the DrugCoded1
        /// overload, the qualifier is not checked.
        /// </summary>
        protected int GetMedId(BenefitResponseMedicationRequestedInformation mri)
        {
            if (mri == null) { return 0; }
            if (mri.MedicationRequested == null) { return 0; }
            if (mri.MedicationRequested.DrugCoded == null) { return 0; }
            if (mri.MedicationRequested.DrugCoded.ProductCode == null) { return 0; }
            if (string.IsNullOrEmpty(mri.MedicationRequested.DrugCoded.ProductCode.Code)) { return 0; }

            return (NDCDictionary.ContainsKey(ConvertNDC2PMID(mri.MedicationRequested.DrugCoded.ProductCode.Code)))
                ? NDCDictionary[ConvertNDC2PMID(mri.MedicationRequested.DrugCoded.ProductCode.Code)] : 0;
        }

        /// <summary>
        /// Same as the overload above, for one alternative's coded drug.
        /// </summary>
        protected int GetMedId(BenefitResponseMedicationRequestedInformationAlternativeMedicationInformation alternative)
        {
            if (alternative == null) { return 0; }
            if (alternative.AlternativeMedication == null) { return 0; }
            if (alternative.AlternativeMedication.DrugCoded == null) { return 0; }
            if (alternative.AlternativeMedication.DrugCoded.ProductCode == null) { return 0; }
            if (string.IsNullOrEmpty(alternative.AlternativeMedication.DrugCoded.ProductCode.Code)) { return 0; }

            return (NDCDictionary.ContainsKey(ConvertNDC2PMID(alternative.AlternativeMedication.DrugCoded.ProductCode.Code)))
                ? NDCDictionary[ConvertNDC2PMID(alternative.AlternativeMedication.DrugCoded.ProductCode.Code)] : 0;
        }

        /// <summary>
        /// A one-entry memo: the last medid looked up and its generic medid, which may be null.
        /// </summary>
        private int? _prescribeMedId;
        private int? _genericSubstituteMedId;
        /// <summary>
        /// Returns null for medid 0 or below. Calling again with the last medid returns the memo
        /// without a query, including a remembered null. Otherwise it reads the first
        /// FDB_Dispensable row for medid and remembers its genericmedid, or null when there is no
        /// row.
        /// </summary>
        protected int? GetGenericMedId(ObjectContext context, int medid)
        {
            if (medid <= 0) return default(int?);
            // Only the last medid is remembered, so alternating between two medids queries every
            // time.
            if ((_prescribeMedId != null) && (medid == _prescribeMedId)) return _genericSubstituteMedId;
            _prescribeMedId = medid;

            lock (context)
            {
                FDB_DispensableFactory factory = new FDB_DispensableFactory(context);
                FDB_Dispensable dispensable = factory.FindFirst("medid = {0}", medid);
                _genericSubstituteMedId = (dispensable != null) ? dispensable.genericmedid : default(int?);
            }
            return _genericSubstituteMedId;
        }

        /// <summary>
        /// Finds the alternative whose medid equals the generic of medid, scanning in array order
        /// and returning the first match. Returns null when the array is null, medid is below 1, no
        /// generic is known, or medid is already its own generic. Matching goes through
        /// GetMedId(DrugCoded1), so only ND-qualified codes loaded by SetNDCDictionary can match.
        /// </summary>
        protected BenefitResponseMedicationRequestedInformationAlternativeMedicationInformation GetGenericAlternative(ObjectContext context, BenefitResponseMedicationRequestedInformationAlternativeMedicationInformation[] alternativeMedicationInformation, int medid)
        {
            if (alternativeMedicationInformation == null) return null;
            if (medid < 1) return null;
            var genericMedId = GetGenericMedId(context, medid);
            if (genericMedId == null) return null;
            if (genericMedId == medid) return null; // original is the generic so this should have been an alternative

            foreach (var alternative in alternativeMedicationInformation)
            {
                if (genericMedId == GetMedId(alternative.AlternativeMedication.DrugCoded)) return alternative; // RFS does not say, return first one
            }
            return null;
        }

        protected enum prmPharmacyTypeEnum 
        { 
            retail, 
            mail,
            specialty,
            longterm
        }
        /// <summary>
        /// Rules in order: no pharmacy or no master gives retail; MailOrderEnabled gives mail. Then
        /// the whole specialty list is searched for MailOrder, then Retail, then Specialty, then
        /// LongTerm, so the name decides priority, not the position in the list. Example:
        /// [Specialty, Retail] gives retail. No match gives retail.
        /// </summary>
        protected prmPharmacyTypeEnum GetDisplayPharmacyType(ListPharmacy pharmacy)
        {
            if (pharmacy == null) { return prmPharmacyTypeEnum.retail; }
            if (pharmacy.MasterPharmacyUid == Guid.Empty) { return prmPharmacyTypeEnum.retail; }
            if (pharmacy.MasterPharmacy.MailOrderEnabled) { return prmPharmacyTypeEnum.mail; }
            foreach (var specialty in pharmacy.MasterPharmacy.SpecialtyTypeXML.Specialtys)
            {
                if (specialty.Name == "MailOrder") { return prmPharmacyTypeEnum.mail; }
            }
            foreach (var specialty in pharmacy.MasterPharmacy.SpecialtyTypeXML.Specialtys)
            {
                if (specialty.Name == "Retail") { return prmPharmacyTypeEnum.retail; }
            }
            foreach (var specialty in pharmacy.MasterPharmacy.SpecialtyTypeXML.Specialtys)
            {
                if (specialty.Name == "Specialty") { return prmPharmacyTypeEnum.specialty; }
            }
            foreach (var specialty in pharmacy.MasterPharmacy.SpecialtyTypeXML.Specialtys)
            {
                if (specialty.Name == "LongTerm") { return prmPharmacyTypeEnum.longterm; }
            }
            return prmPharmacyTypeEnum.retail; // have not found a case yet so default
        }
        /// <summary>
        /// Text longer than "Preferred" (9 characters) that starts with "Preferred" gets
        /// "On-Formulary/" in front: "Preferred Level 2" becomes "On-Formulary/Preferred Level 2",
        /// but "Preferred" alone is unchanged. Three exact, case-sensitive values are renamed, and
        /// all other text, including null and empty, is returned as it is.
        /// </summary>
        protected string AssimilateFormularyStatus(string formularyStatus)
        {
            if (string.IsNullOrEmpty(formularyStatus)) { return formularyStatus; }
            if (formularyStatus.Length > "Preferred".Length)
            {
                if (formularyStatus.Substring(0, "Preferred".Length) == "Preferred")
                {
                    return "On-Formulary/" + formularyStatus;
                }
            }
            // Only the all-capitals form matches; "Unknown" already passes through unchanged.
            if (formularyStatus == "UNKNOWN")
            {
                return "Unknown";
            }
            if (formularyStatus == "Not Reimbursable")
            {
                return "Non-Reimbursable";
            }
            if (formularyStatus == "Not Formulary")
            {
                return "Non-Formulary";
            }
            return formularyStatus;
        }
        #endregion



    }
}
