/*
 * Builds a specialty-medication initiation request as XML for one visit medication, posts it, and
 * records the outcome on that medication. PostSpoRequest screens out medications that are not
 * specialty drugs, are already posted or accepted, or have no pharmacy. It then resolves the
 * client id and hands an InitiationMessageValue to GenerateRequest, which assembles the header and
 * body through the Generate helpers. InitiationMessageValue and its nested value classes read the
 * pharmacy, patient, prescriber and SIG when each property is read, escaping or cleaning text on
 * the way. The thread-static client id is the only shared state: PostSpoRequest clears it,
 * SetClientIdFromPrm may fill it, and the InitiationMessageValue constructor reads it, so these
 * must run in that order on one thread.
 */
using cyviRix.Prm.BusinessObject;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using cyviRix.FrameworkBO.Util.MobileUtils;
using cyviRix.FrameworkBO.WebServices.RestClients.SureScripts;
using cyviRix.Framework.Context;
using cyviRix.Framework.Service;
using cyviRix.Utility;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.Surescripts
{
    /// <summary>
    /// Every member is static, so the only state carried between calls is the thread-static client
    /// id field.
    /// </summary>
    public class SpoInitiation
    {
        /// <summary>
        /// Each element name below is built as namespace plus local name, and GenerateRequest
        /// declares an xmlns prefix for each of these on the root so that children serialize with
        /// those prefixes.
        /// </summary>
        private static readonly XNamespace Spo = "http://www.surescripts.com/messaging";
        private static readonly XNamespace Datatypes = "http://www.ncpdp.org/schema/datatypes";
        private static readonly XNamespace Transport = "http://www.ncpdp.org/schema/transport";
        private static readonly XNamespace Structures = "http://www.ncpdp.org/schema/structures";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Used only as the text of the xsi:schemaLocation attribute, which holds a namespace
        /// followed by a schema file name separated by a space.
        /// </summary>
        private static readonly XNamespace SchemaLocation = "http://www.surescripts.com/messaging spo.xsd";
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so posts running on different threads
        /// cannot read each other's client id. A value left on a thread by an earlier request is
        /// cleared at the start of PostSpoRequest.
        /// </summary>
        [ThreadStatic] private static string _mutuallyDefinedId;

        /// <summary>
        /// Returns nothing: the outcome is written to SpoRequest, SpoResponse, SpoStatus and
        /// SetStatus on the medication. FormularyXML and MedicationSIG are read without null
        /// checks, so both must be set before calling.
        /// </summary>
        public static void PostSpoRequest(ObjectContext context, RelVisitMedication relVisitMedication, Guid eRxOutboundUid, PRMServerContext server = null)
        {
            // An empty outbound uid is replaced so that a message id always exists for the
            // PrescriberOrderNumber element.
            if (eRxOutboundUid == Guid.Empty)
                eRxOutboundUid = Guid.NewGuid();
            // The 36-character Guid string loses its four hyphens and becomes 32 hex characters.
            // This id is sent only as PrescriberOrderNumber, because the header MessageID gets a
            // separate fresh id.
            string messageId = eRxOutboundUid.ToString().Replace("-", "");

            // Only post for specialty drugs that have not been posted yet.
            if (relVisitMedication.FormularyXML.IsSpecialtySureScripts != true || relVisitMedication.SpoStatus == RelVisitMedication.SpoStatuss.Posted ||
                relVisitMedication.SpoStatus == RelVisitMedication.SpoStatuss.Accepted)
                return;

            // A missing pharmacy marks the medication Failed and Rejected before any XML is built
            // or any network call is made.
            if (relVisitMedication.MedicationSIG.PharmacyUid == Guid.Empty)
            {
                relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Failed;
                relVisitMedication.SetStatus(RelVisitMedication.Statuss.Rejected, "SPE Request Failed: Pharmacy Not Set");
                return;
            }
            // The client id is fetched from the given server for each request, because one process
            // may post for several practices; without a server the message uses the local client id.
            _mutuallyDefinedId = null;
            // The field was just cleared, so SetClientIdFromPrm always performs the remote lookup
            // when a server is given.
            if (server != null)
                SetClientIdFromPrm(server);
            
            // The constructor reads _mutuallyDefinedId, so it must come after the block above.
            var messageValue = new InitiationMessageValue(relVisitMedication, messageId);
            var request = GenerateRequest(messageValue);
            // The request text is saved and the status set to Posted before the post. Posted also
            // makes any later call for this medication return early at the filter above.
            relVisitMedication.SpoRequest = request;
            relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Posted;
            // The raw response string is stored unchanged, whatever its content, before any
            // parsing.
            var response = SureScriptsRepository.PostInitiateEnrollment(context, request);
            relVisitMedication.SpoResponse = response;

            try
            {
                XmlDocument rRespDoc = new XmlDocument();
                // LoadXml throws on a null, empty or malformed response, and the catch below turns
                // that into Failed and Rejected.
                rRespDoc.LoadXml(response);
                // check for Acknowledgement code "010" or "700"
                switch (rRespDoc.DocumentElement?.LastChild?.FirstChild?.FirstChild?.InnerText)
                {
                    // Only "010" counts as acceptance. Code "700", any other text, and a null from
                    // a missing node anywhere in the child chain above all end as Failed and
                    // Rejected.
                    case "010":
                        relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Accepted;
                        relVisitMedication.SetStatus(RelVisitMedication.Statuss.Sent, "SPE Request Acknowledged");
                        break;
                    case "700":
                        relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Failed;
                        relVisitMedication.SetStatus(RelVisitMedication.Statuss.Rejected, "SPE Request Failed");
                        break;
                    default:
                        relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Failed;
                        relVisitMedication.SetStatus(RelVisitMedication.Statuss.Rejected, "SPE Request Failed");
                        break;
                }
            }
            catch (Exception)
            {
                // Any parse or navigation exception is handled as a failed request rather than
                // passed to the caller.
                relVisitMedication.SpoStatus = RelVisitMedication.SpoStatuss.Failed;
                relVisitMedication.SetStatus(RelVisitMedication.Statuss.Rejected, "SPE Request Failed");
            }
        }

        /// <summary>
        /// Assembles the full SPOMessage document and returns it as text with an XML declaration
        /// line.
        /// </summary>
        private static string GenerateRequest(InitiationMessageValue messageValue)
        {
            // The declaration is kept on the document only so that the last line can print it.
            var request = new XDocument(new XDeclaration("1.0", "UTF-8", null));
            var spoMessage = new XElement(Spo + "SPOMessage",
                new XAttribute(XNamespace.Xmlns + "spo", Spo),
                new XAttribute(XNamespace.Xmlns + "datatypes", Datatypes),
                new XAttribute(XNamespace.Xmlns + "transport", Transport),
                new XAttribute(XNamespace.Xmlns + "structures", Structures),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XAttribute("DatatypesVersion", "v2013101"),
                new XAttribute("TransportVersion", "v2013101"),
                new XAttribute("TransactionDomain", "Specialized"),
                new XAttribute("TransactionVersion", "v2013101"),
                new XAttribute("StructuresVersion", "v2013101"),
                new XAttribute("ECLVersion", "v2013101"),
                new XAttribute(Xsi + "schemaLocation", SchemaLocation));
            request.Add(spoMessage);
            
            // Header must be added before Body so that it serializes first in the message.
            spoMessage.Add(GenerateHeader(messageValue));
            spoMessage.Add(GenerateBody(messageValue));

            // XDocument.ToString leaves out the declaration, so it is written by hand followed by
            // a newline. The result is the exact string that is posted and stored in SpoRequest.
            return $"{request.Declaration}\n{request}";
        }

        private static XElement GenerateHeader(InitiationMessageValue messageValue)
        {
            // To carries the receiver chosen from test mode, From carries the prescriber's SPI,
            // and MessageID is the fresh id, not the outbound uid.
            return new XElement(Spo + "Header",
                new XElement(Transport + "To",
                    new XAttribute("Qualifier", "ZZZ"),
                    messageValue.ReceiverId),
                new XElement(Transport + "From",
                    new XAttribute("Qualifier", "D"),
                    messageValue.Prescriber.Spi),
                new XElement(Transport + "MessageID", messageValue.MessageId),
                new XElement(Transport + "SentTime", messageValue.SentTime),
                new XElement(Transport + "SenderSoftware",
                    new XElement(Transport + "SenderSoftwareDeveloper", "Dralano"),
                    new XElement(Transport + "SenderSoftwareProduct", "PRM"),
                    new XElement(Transport + "SenderSoftwareVersionRelease", "2016"))
                );
        }

        private static XElement GenerateBody(InitiationMessageValue messageValue)
        {
            // The SPOReferenceID uses the same fresh id as the header MessageID.
            var body = new XElement(Spo + "Body");
            var initiationRequest = new XElement(Spo + "SPOInitiationRequest",
                new XElement(Spo + "SPOReferenceID", messageValue.ReferenceId)
                );
            body.Add(initiationRequest);

            // Children are added in the order Pharmacy, Patient, Prescriber, MedicationPrescribed.
            // GeneratePharmacy may return null, and XContainer.Add ignores null, so that element
            // is then left out.
            initiationRequest.Add(GeneratePharmacy(messageValue));
            initiationRequest.Add(GeneratePatient(messageValue));
            initiationRequest.Add(GeneratePrescriber(messageValue));
            initiationRequest.Add(GenerateMedicationPrescribed(messageValue));

            return body;
        }

        private static XElement GeneratePharmacy(InitiationMessageValue messageValue)
        {
            // Returning null leaves out the whole Pharmacy element, because the caller's Add
            // ignores null.
            if (!messageValue.Pharmacy.HasPharmacy)
                return null;

            // NCPDPID is always emitted; when there is no master pharmacy its value is null and
            // the element is empty.
            var identification = new XElement(Structures + "Identification",
                new XElement(Datatypes + "NCPDPID", messageValue.Pharmacy.Ncpdpid));
            // NPI is added only when non-blank, so a pharmacy without one has NCPDPID alone.
            if (!string.IsNullOrWhiteSpace(messageValue.Pharmacy.Npi))
                identification.Add(new XElement(Datatypes + "NPI", messageValue.Pharmacy.Npi));
            var pharmacyBody = new XElement(Spo + "Pharmacy",
                identification,
                new XElement(Structures + "BusinessName", messageValue.Pharmacy.BusinessName));
            // A null address yields null from GenerateAddress, so no Address element is added.
            pharmacyBody.Add(GenerateAddress(messageValue.Pharmacy.Address));
            // Unlike the patient's, the pharmacy telephone block is always emitted, even when no
            // phone was found.
            pharmacyBody.Add(new XElement(Structures + "CommunicationNumbers", 
                new XElement(Datatypes + "PrimaryTelephone",
                    new XElement(Datatypes + "Number", messageValue.Pharmacy.Number))));

            return pharmacyBody;
        }

        private static XElement GeneratePatient(InitiationMessageValue messageValue)
        {
            // PatientValue reads its patient without a null check, so a medication with no visit
            // patient throws here. This happens outside the try block in PostSpoRequest.
            var patient = new XElement(Spo + "Patient",
                new XElement(Structures + "Identification", 
                    new XElement(Datatypes + "MedicalRecordIdentificationNumberEHR", messageValue.Patient.PatientId),
                    new XElement(Datatypes + "MutuallyDefined", messageValue.MutuallyDefined)),
                new XElement(Structures + "Name",
                    new XElement(Datatypes + "LastName", messageValue.Patient.LastName),
                    new XElement(Datatypes + "FirstName", messageValue.Patient.FirstName)),
                new XElement(Structures + "Gender", messageValue.Patient.Gender),
                new XElement(Structures + "DateOfBirth",
                    new XElement(Datatypes + "Date", messageValue.Patient.DateOfBirth)));
            patient.Add(GenerateAddress(messageValue.Patient.Address));
            // The patient's CommunicationNumbers block is added only when a non-blank preferred
            // phone exists.
            if (!string.IsNullOrWhiteSpace(messageValue.Patient.Number))
                patient.Add(new XElement(Structures + "CommunicationNumbers",
                    new XElement(Datatypes + "PrimaryTelephone",
                        new XElement(Datatypes + "Number", messageValue.Patient.Number))));

            return patient;
        }

        private static XElement GeneratePrescriber(InitiationMessageValue messageValue)
        {
            // Each prescriber field prefers the provider directory entry for the visit's service
            // site and falls back to the provider itself.
            var prescriber = new XElement(Spo + "Prescriber",
                new XElement(Structures + "Identification", new XElement(Datatypes + "NPI", messageValue.Prescriber.Npi)),
                new XElement(Structures + "Name", 
                    new XElement(Datatypes + "LastName",messageValue.Prescriber.LastName),
                    new XElement(Datatypes + "FirstName", messageValue.Prescriber.FirstName)));
            prescriber.Add(GenerateAddress(messageValue.Prescriber.Address));
            // Both the primary telephone and the fax blocks are always emitted. Each comes from
            // its own fallback chain in PrescriberValue.
            prescriber.Add(new XElement(Structures + "CommunicationNumbers", 
                new XElement(Datatypes + "PrimaryTelephone", 
                    new XElement(Datatypes + "Number", XmlUtility.Clean(messageValue.Prescriber.PrimaryNumber))),
                new XElement(Datatypes + "Fax",
                    new XElement(Datatypes + "Number", XmlUtility.Clean(messageValue.Prescriber.FaxNumber)))));
            return prescriber;
        }

        private static XElement GenerateMedicationPrescribed(InitiationMessageValue messageValue)
        {
            // Child order is description, coded drug with strength, quantity, days supply and SIG.
            // Null property values produce empty elements rather than omitted ones.
            var medication = new XElement(Spo + "MedicationPrescribed",
                new XElement(Structures + "DrugDescription", messageValue.MedicationPrescribed.DrugDescription),
                new XElement(Structures + "DrugCoded",
                    new XElement(Datatypes + "ProductCode", 
                        new XElement(Datatypes + "Code", messageValue.MedicationPrescribed.Ndc),
                        new XElement(Datatypes + "Qualifier", "ND")
                   ),
                   new XElement(Datatypes + "Strength", 
                        new XElement(Datatypes + "StrengthValue", messageValue.MedicationPrescribed.StrengthValue)
                   )),
                new XElement(Structures + "Quantity",
                    new XElement(Datatypes + "Value", messageValue.MedicationPrescribed.Value),
                    new XElement(Datatypes + "CodeListQualifier", "38"),
                    new XElement(Datatypes + "QuantityUnitOfMeasure",
                        new XElement(Datatypes + "Code", messageValue.MedicationPrescribed.Code)
                    )),
                new XElement(Structures + "DaysSupply", messageValue.MedicationPrescribed.DaysSupply),
                new XElement(Structures + "Sig", 
                    new XElement(Structures + "SigText", messageValue.MedicationPrescribed.SigText))
                );
            // Carries the id derived from PostSpoRequest's outbound uid, which ties this request
            // back to that record.
            medication.Add(new XElement(Spo + "PrescriberOrderNumber", messageValue.MedicationPrescribed.PrescriberOrderNumber));
                
            return medication;
        }

        /// <summary>
        /// Returns null for a null address so that the caller's Add skips it.
        /// </summary>
        private static XElement GenerateAddress(AddressBase address)
        {
            if (address == null)
                return null;

            var addressXml = new XElement(Structures + "Address");
            // Each address line, city, state and postal code is added only when non-blank, using a
            // null that Add ignores. CountryCode is always "US".
            addressXml.Add(string.IsNullOrWhiteSpace(address.Address1)
                ? null
                : new XElement(Datatypes + "AddressLine1", XmlUtility.Escape(address.Address1)));
            addressXml.Add(string.IsNullOrWhiteSpace(address.Address2)
                ? null 
                : new XElement(Datatypes + "AddressLine2", XmlUtility.Escape(address.Address2)));
            addressXml.Add(string.IsNullOrWhiteSpace(address.City) ? null : new XElement(Datatypes + "City", XmlUtility.Escape(address.City)));
            addressXml.Add(string.IsNullOrWhiteSpace(address.State) ? null : new XElement(Datatypes + "StateProvince", XmlUtility.Escape(address.State)));
            addressXml.Add(string.IsNullOrWhiteSpace(address.Zip) ? null : new XElement(Datatypes + "PostalCode", XmlUtility.Escape(address.Zip)));
            addressXml.Add(new XElement(Datatypes + "CountryCode", "US"));
            return addressXml;
        }

        /// <summary>
        /// Runs MobileUtil.GetClientIdFromPrm on the given server through SyncTaskManagerClient,
        /// naming the type and method as strings, and stores the returned text.
        /// </summary>
        private static void SetClientIdFromPrm(PRMServerContext server)
        {
            // An id already set on this thread is kept, so no second remote lookup is made.
            if (!string.IsNullOrEmpty(_mutuallyDefinedId))
                return;
            // A null result leaves the local client id to be used for this request.
            _mutuallyDefinedId = SyncTaskManagerClient.StartSyncTaskWithMethod<string>(
                server,
                typeof(MobileUtil).FullName,
                nameof(MobileUtil.GetClientIdFromPrm));
        }

        /// <summary>
        /// The scalar ids are computed once in the constructor, while the nested value objects read
        /// their sources only when GenerateRequest reads each property.
        /// </summary>
        private class InitiationMessageValue
        {
            public InitiationMessageValue(RelVisitMedication relVisitMedication, string messageId)
            {
                // If the specialty configuration is not found, testMode is null, and the
                // comparison below then treats it as false.
                bool? testMode = new TransmissionConfigurationFactory(relVisitMedication.Context)
                    .FindObject(SystemGuid.TransmissionConfigurationSpecialtyPatientOnboard)
                    ?.TestMode;
                // One fresh id, with hyphens removed, is shared by MessageId and ReferenceId.
                var spoId = Guid.NewGuid().ToString().Replace("-", "");

                // Test mode gives the interpolated receiver "SS1SPO"; otherwise the receiver is
                // "SPOINI".
                ReceiverId = testMode == true ? $"SS1{"SPO"}" : "SPOINI";
                MessageId = spoId;
                ReferenceId = spoId;
                // UtcNow with millisecond precision, followed by the literal Z, marks the time as
                // UTC.
                SentTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); // ISO 8601 timestamp 
                // The server's client id for this request wins; the local lookup runs only when no
                // server value was fetched.
                MutuallyDefined = _mutuallyDefinedId ?? new MobileUtil().GetClientId(relVisitMedication?.Context);

                // Null chains pass null into the value classes, but only PharmacyValue guards
                // against it, through HasPharmacy; the others throw when their properties are
                // read.
                Pharmacy = new PharmacyValue(relVisitMedication?.Pharmacy);
                Patient = new PatientValue(relVisitMedication?.Visit?.Patient);
                Prescriber = new PrescriberValue(relVisitMedication);
                MedicationPrescribed = new MedicationPrescribedValue(relVisitMedication, messageId);
            }

            public string ReceiverId { get; }
            public string MessageId { get; }
            public string ReferenceId { get; }
            public string SentTime { get; }
            public string MutuallyDefined { get; }
            public PharmacyValue Pharmacy { get; }
            public PatientValue Patient { get; }
            public PrescriberValue Prescriber { get; }
            public MedicationPrescribedValue MedicationPrescribed { get; }

            public class PharmacyValue
            {
                private readonly ListPharmacy _pharmacy;

                public PharmacyValue(ListPharmacy pharmacy)
                {
                    _pharmacy = pharmacy;
                }

                /// <summary>
                /// GeneratePharmacy checks this first, so the other members here may read _pharmacy
                /// without null checks.
                /// </summary>
                public bool HasPharmacy => _pharmacy != null;

                public string Ncpdpid
                {
                    get
                    {
                        // NCPDPID comes from the master pharmacy's PharmacyID; with no master
                        // pharmacy the result is null.
                        var masterPharmacy = _pharmacy.MasterPharmacy;
                        return masterPharmacy == null ? null : XmlUtility.Escape(masterPharmacy.PharmacyID);
                    }
                }

                public string Npi
                {
                    get
                    {
                        var masterPharmacy = _pharmacy.MasterPharmacy;
                        return masterPharmacy == null ? null : XmlUtility.Escape(masterPharmacy.NPI);
                    }
                }

                public string BusinessName => XmlUtility.Escape(_pharmacy.Name);

                public AddressBase Address => _pharmacy.Address;

                public string Number
                {
                    get
                    {
                        // Takes the first non-null of the three phones; only null is skipped by
                        // the null-coalescing operator.
                        var phone =
                            _pharmacy.Phone1 ??
                            _pharmacy.Phone2 ??
                            _pharmacy.Phone3;
                        return XmlUtility.Clean(phone);
                    }
                }
            }

            public class PatientValue
            {
                private readonly Patient _patient;

                public PatientValue(Patient patient)
                {
                    _patient = patient;
                }

                public string PatientId => _patient.ExternalID;

                public string LastName => XmlUtility.Escape(_patient.Person.LastName);

                public string FirstName => XmlUtility.Escape(_patient.Person.FirstName);

                //ANSI Code of 'Male' or 'Female' as per NCPDP standard for eRx
                public string Gender
                {
                    get
                    {
                        // The gender code is uppercased; a missing gender gives null and therefore
                        // an empty Gender element.
                        var code = _patient.Person.Gender?.SurescriptsANSICode;
                        return code == null ? null : XmlUtility.Escape(code.ToUpper());
                    }
                }

                /// <summary>
                /// Formatted as a four-digit year, two-digit month and two-digit day joined by
                /// hyphens.
                /// </summary>
                public string DateOfBirth => _patient.Person.Birthdate.ToString("yyyy-MM-dd");

                public AddressBase Address => _patient.Person.Address1;

                public string Number => XmlUtility.Clean(_patient.Person.PreferredPhoneNumber());
            }

            public class PrescriberValue
            {
                private readonly Provider _provider;
                private readonly ProviderDirectory _providerDirectory;
                private readonly ListServiceSite _serviceSite;
                private readonly PracticeSettings _practiceSettings;

                public PrescriberValue(RelVisitMedicationBase relVisitMedication)
                {
                    // The directory lookup needs both the provider and the service site; if either
                    // is missing, every field falls back to the provider.
                    _provider = relVisitMedication?.MedicationSIG?.Provider;
                    _serviceSite = relVisitMedication?.Visit?.ServiceSite;
                    if (_provider != null && _serviceSite != null)
                        _providerDirectory = ProviderDirectory.GetProviderDirectory(_provider, _serviceSite.ServiceSiteUid);

                    // The first practice settings row supplies the last-resort phone for both the
                    // primary and fax chains.
                    if (relVisitMedication != null)
                        _practiceSettings = new PracticeSettingsFactory(relVisitMedication.Context).FindAllObjects().FirstOrDefault();
                }

                /// <summary>
                /// Throws if both the directory entry and the provider are missing.
                /// </summary>
                public string Spi => _providerDirectory?.SPI ?? _provider.SPI;

                public string Npi => _providerDirectory?.NPI ?? XmlUtility.Escape(_provider.NPI);

                public string LastName => _providerDirectory?.LastName ?? _provider.Person.LastName;

                public string FirstName => _providerDirectory?.FirstName ?? _provider.Person.FirstName;

                public AddressBase Address => _providerDirectory?.Address ?? _provider.Person.Address1;

                /// <summary>
                /// Tries office and then work phones, first on the service site, then on the
                /// directory entry, then on the provider, and finally uses the practice main phone.
                /// </summary>
                public Phone PrimaryNumber =>
                    _serviceSite?.GetPrimaryPhone(SystemGuid.PhoneType_Office)
                    ?? _serviceSite?.GetPrimaryPhone(SystemGuid.PhoneType_Work)
                    ?? _providerDirectory?.GetPrimaryPhone(SystemGuid.PhoneType_Office)
                    ?? _providerDirectory?.GetPrimaryPhone(SystemGuid.PhoneType_Work)
                    ?? _provider?.GetPrimaryPhone(SystemGuid.PhoneType_Office)
                    ?? _provider?.GetPrimaryPhone(SystemGuid.PhoneType_Work)
                    ?? _practiceSettings?.MainPhone;

                /// <summary>
                /// With no fax found on the site, directory or provider, the practice main phone is
                /// sent as the fax number.
                /// </summary>
                public Phone FaxNumber =>
                    _serviceSite?.GetPrimaryPhone(SystemGuid.PhoneType_Fax)
                    ?? _providerDirectory?.GetPrimaryPhone(SystemGuid.PhoneType_Fax)
                    ?? _provider?.GetPrimaryPhone(SystemGuid.PhoneType_Fax)
                    ?? _practiceSettings?.MainPhone;
            }

            public class MedicationPrescribedValue
            {
                private readonly MedicationSIG _sig;
                private readonly string _messageId;

                public MedicationPrescribedValue(RelVisitMedication medication, string messageId)
                {
                    _sig = medication?.MedicationSIG;
                    _messageId = messageId;
                }

                public string DrugDescription => XmlUtility.Escape(_sig.Name);

                public string Ndc
                {
                    get
                    {
                        // Dispense-as-written keeps the prescribed NDC. Otherwise a generic
                        // equivalent is looked up, and the prescribed NDC is used only when none
                        // is found.
                        if (_sig.DispenseAsWritten)
                            return _sig.NDC;
                        return FindGenericNdc() ?? _sig.NDC;
                    }
                }

                public string StrengthValue => XmlUtility.Escape(_sig.Strength);

                public string Value
                {
                    get
                    {
                        var detail = _sig.FirstSIGDetail;
                        // Quantity comes from the first SIG detail; with no detail it is null.
                        return detail == null ? null : XmlUtility.Escape(detail.Quantity);
                    }
                }

                public string Code => XmlUtility.Escape(_sig.PotencyUnitCode);

                public string DaysSupply
                {
                    get
                    {
                        // The duration of the first SIG detail becomes the days supply; for
                        // example, a duration of 30 gives "30", and a missing duration gives an
                        // empty element.
                        var duration = _sig.FirstSIGDetail?.DurationNull;
                        return duration.HasValue ? XmlUtility.Escape(duration.Value.ToString()) : null;
                    }
                }

                public string SigText => XmlUtility.Escape(_sig.FullTextSIG);

                public string PrescriberOrderNumber => _messageId;

                private string FindGenericNdc()
                {
                    // Asks the stored procedure for equivalent dispensable drugs for the SIG's
                    // FDB_MEDID. It requests generic names only, at most 100 rows, and excludes
                    // user-defined, brand, obsolete and inactive entries.
                    var list = new ViewFindDispensableFactory(_sig.Context).FindStoredProcedure(
                        "LoadViewFindDispensable",
                        "@viewName", "FindEquivalentDispensableDrug",
                        "@UserUid", null,
                        "@medid", _sig.FDB_MEDID,
                        "@classid", null,
                        "@descsearch", " %",
                        "@maxRows", 100,
                        "@hicl", null,
                        "@mnid", null,
                        "@gcnseqno", null,
                        "@includeUserDefined", 0,
                        "@includeBrandName", 0,
                        "@includeGenericName", 1,
                        "@includeObsolete", 0,
                        "@includeInactive", 0,
                        "@AbbreviateCopay", 1,
                        "@includeFormularyAlternatives", 0,
                        "@FormularyVendorUid", null,
                        "@FormularyIdentifierUid", null,
                        "@FormularyOrgUid", null,
                        "@FormularyAlternativesOrgUid", null,
                        "@FormularyCopayOrgUid", null,
                        "@FormularyCoverageOrgUid", null,
                        "@PatienteRxEligibilityUid", null);
                    // Returns the NDC of the first row whose NameTypeCode and NDC columns are both
                    // non-null and whose NameTypeCode is "2". The null checks come first, before
                    // the typed properties are read.
                    foreach (var item in list)
                        if (item is ViewFindDispensable dispensable
                            && !dispensable.IsDBNullValue("NameTypeCode")
                            && !dispensable.IsDBNullValue("NDC")
                            && dispensable.NameTypeCode == "2")
                            return dispensable.NDC;
                    // No matching row gives null, and the Ndc property then falls back to the
                    // prescribed NDC.
                    return null;
                }
            }
        }
    }
}
