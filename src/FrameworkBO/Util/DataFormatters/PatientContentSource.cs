using System;
using System.Collections.Generic;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// The patient section: name, birth date, record numbers, addresses, phones and e-mails, the
    /// primary and referring providers, and (when built for an account) the responsible party.
    /// </summary>
    public class PatientContentSource : PersonContentSource
    {
        /// <summary>
        /// Element names (before the Prefix). Names, addresses, phones and e-mails follow the
        /// person pattern: Patient + FirstName…, PatientPrimary/PatientSecondary + AddressLine1…,
        /// Patient + MainPhone…; the providers are written by the provider source under the
        /// Primary and ReferredBy prefixes (PrimaryProviderLastName, ReferredByProviderLastName…),
        /// the responsible party under ResponsibleParty (ResponsiblePartyLastName…).
        /// </summary>
        public enum FieldNames
        {
            PatientBirthdate,
            PatientAge,
            PatientMedicalRecordNumber,
            PatientExternalID,
            PatientNotes,
            ResponsiblePartyRelationship
        }

        private readonly Guid accountUid = Guid.Empty;
        private Patient patient;
        private Person person;
        private string requestedFields;

        public PatientContentSource()
            : base()
        {
        }

        /// <summary>A patient source that also writes the responsible party of the account.</summary>
        public PatientContentSource(Guid accountUid)
            : this()
        {
            this.accountUid = accountUid;
        }

        /// <summary>Writes the patient's elements into the caller's writer; nothing when the patient is not found.</summary>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid inPatientUid, string data, string fieldParameters)
        {
            writer = inWriter;
            Prefix = prefix;
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, inPatientUid, fieldsRequestedDocument))
            {
                FormatElements();
            }
        }

        /// <summary>Writes a Patient element (PatientUid attribute) holding the patient's elements.</summary>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inPatientUid, string data, string fieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, inPatientUid, fieldsRequestedDocument))
            {
                InitializeOutput();
                writer.WriteStartElement("Patient");
                writer.WriteAttributeString("PatientUid", inPatientUid.ToString());
                FormatElements();
                writer.WriteEndElement();
            }
        }

        public override string Save()
        {
            if (writer == null)
            {
                return "";
            }
            return TerminateOutput();
        }

        /// <summary>
        /// The patient of a Patient, Visit, Appointment or PatientCase; an empty list for a restricted
        /// patient (AnyItemsRestricted is then set) and for other roots.
        /// </summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();
            Guid patientUid = Guid.Empty;
            switch (fromRootObject)
            {
                case "Patient":
                    patientUid = fromUid;
                    break;
                case "Visit":
                    Visit visit = new VisitFactory(context).FindObject(fromUid);
                    patientUid = visit == null ? Guid.Empty : visit.PatientUid;
                    break;
                case "Appointment":
                    Appointment appointment = new AppointmentFactory(context).FindObject(fromUid);
                    patientUid = appointment == null ? Guid.Empty : appointment.PatientUid;
                    break;
                case "PatientCase":
                    PatientCase patientCase = new PatientCaseFactory(context).FindObject(fromUid);
                    patientUid = patientCase == null ? Guid.Empty : patientCase.PatientUid;
                    break;
            }
            if (patientUid == Guid.Empty)
            {
                return uids;
            }
            if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedPatient)
            {
                AnyItemsRestricted = true;
                return uids;
            }
            uids.Add(patientUid);
            return uids;
        }

        private bool LoadData(ObjectContext context, Guid inPatientUid, string fields)
        {
            if (inPatientUid == Guid.Empty)
            {
                return false;
            }
            patient = UseContextObjects
                ? context.GetLocalObject<Patient>(inPatientUid)
                : new PatientFactory(context).FindObject(inPatientUid);
            if (patient == null)
            {
                return false;
            }
            person = patient.Person;
            requestedFields = fields;
            return person != null;
        }

        private void FormatElements()
        {
            FormatName("Patient", person);
            if (!person.IsDBNullValue("Birthdate"))
            {
                FormatDateNode(FieldNames.PatientBirthdate.ToString(), (DateTime)person.Birthdate);
                FormatElement(FieldNames.PatientAge.ToString(), person.Age);
            }
            if (IsNotEmptyString(patient.MedicalRecordNumber))
            {
                FormatElement(FieldNames.PatientMedicalRecordNumber.ToString(), patient.MedicalRecordNumber.Trim());
            }
            if (IsNotEmptyString(patient.ExternalID))
            {
                FormatElement(FieldNames.PatientExternalID.ToString(), patient.ExternalID.Trim());
            }
            if (IsNotEmptyString(person.Notes))
            {
                FormatElement(FieldNames.PatientNotes.ToString(), person.Notes);
            }
            FormatAddress("PatientPrimary", person.Address1);
            FormatAddress("PatientSecondary", person.Address2);
            FormatPhoneAndEmail("Patient", person);

            // The providers are written only when the field list names them (or gives no list). A
            // caller that writes its own referring provider masks "ReferredBy" in the list it passes.
            if (patient.ProviderUid != Guid.Empty && NeedsField(requestedFields, "PrimaryProvider"))
            {
                LoadProvider("Primary", patient.ProviderUid);
            }
            if (patient.ReferredByProviderUid != Guid.Empty && NeedsField(requestedFields, "ReferredBy"))
            {
                LoadProvider("ReferredBy", patient.ReferredByProviderUid);
            }

            if (accountUid != Guid.Empty)
            {
                FormatResponsibleParty();
            }
        }

        private void LoadProvider(string providerPrefix, Guid providerUid)
        {
            using (ProviderContentSource providerSource = new ProviderContentSource())
            {
                providerSource.UseContextObjects = UseContextObjects;
                providerSource.RPNOptions = rpnOptions;
                providerSource.NestedCall = true;
                providerSource.Load(writer, Prefix + providerPrefix, objectContext, requestedFields, providerUid, null, null);
            }
        }

        private void FormatResponsibleParty()
        {
            Account account = new AccountFactory(objectContext).FindObject(accountUid);
            if (account == null || account.AccountResponsiblePartyUid == Guid.Empty)
            {
                return;
            }
            AccountResponsibleParty responsibleParty = new AccountResponsiblePartyFactory(objectContext).FindObject(account.AccountResponsiblePartyUid);
            if (responsibleParty == null || responsibleParty.PersonUid == Guid.Empty)
            {
                return;
            }
            FormatName("ResponsibleParty", new PersonFactory(objectContext).FindObject(responsibleParty.PersonUid));
            if (account.ResponsiblePartyRelationship != null && IsNotEmptyString(account.ResponsiblePartyRelationship.Name))
            {
                FormatElement(FieldNames.ResponsiblePartyRelationship.ToString(), account.ResponsiblePartyRelationship.Name);
            }
        }
    }
}
