/*
 * Writes one appointment record as XML elements into an XmlTextWriter, using the base class's
 * formatting helpers. LoadData fetches the appointment by Guid into the shared objectContext, and
 * FormatElements then writes its fields in a fixed order. The first Load overload writes into a
 * writer the caller already has open. The second sets up its own output and wraps the fields in an
 * Appointment element, and Save returns that output as text. Unless NestedCall is set, case,
 * provider and patient content sources write into the same writer, and each is marked NestedCall
 * before it loads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Neo.Core;
using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.Util.DataFormatters
{
    //-----------------------------------------------------------------------------
    //-----------------------------------------------------------------------------
    public class AppointmentContentSource : ContentSourceBase
    {
        /// <summary>
        /// Each member name, turned into text with ToString(), is used directly as an element name,
        /// so renaming a member changes the output XML.
        /// </summary>
        public enum FieldNames
        {
            AppointmentStatus,
            AppointmentType,
            AppointmentAuthorizationCode,
            AppointmentCheckinDate,
            AppointmentDischargeDate,
            AppointmentEndDate,
            AppointmentReason,
            AppointmentReferringDate,
            AppointmentSiteName,
            AppointmentStartDate,
            AppointmentSiteAddresses,
            AppointmentExternalID
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        private Appointment appointment;
        /// <summary>
        /// Assigned only by the second Load overload and then passed on, in some cases rewritten,
        /// to the case, provider and patient sources.
        /// </summary>
        private string      fieldsRequested;
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        public AppointmentContentSource(
            ) : base()
        {

        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, 
            string fieldsRequestedDocument, Guid inAppointmentUid, string data, string fieldParameters)
        {
            // The writer belongs to the caller. No element is started here, so fields go into
            // whatever element the caller has open.
            writer = inWriter;
            this.Prefix = prefix;
            // The first non-null context is kept. Later calls that pass a different context still
            // use the one stored earlier.
            if (objectContext == null)
                objectContext = context;

            // LoadData returns false for an empty Guid or a missing appointment, and then nothing
            // is written.
            if (LoadData(objectContext, inAppointmentUid, fieldsRequestedDocument))
                FormatElements();
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inAppointmentUid, string data, 
            string inFieldParameters)
        {
            // Stored before loading so the nested sources started in GetAppointmentInfo receive
            // the same field list.
            fieldsRequested = fieldsRequestedDocument;
            if (objectContext == null)
                objectContext = context;

            if (LoadData(objectContext, inAppointmentUid, fieldsRequestedDocument))
            {
                // Must run before writer is used on the next line. It comes only after a
                // successful load, so a failed load starts no output.
                this.InitializeOutput();
                writer.WriteStartElement("Appointment");
                // Guid.ToString() with no format gives the hyphenated 32-digit form.
                writer.WriteAttributeString("AppointmentUid", inAppointmentUid.ToString());

                FormatElements();
                writer.WriteEndElement();
            }
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        public override string Save()
        {
            // Returns an empty string when no writer was ever assigned, for example on a fresh
            // instance whose LoadData failed.
            if (writer == null)
                return "";
            else
                return TerminateOutput();
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Query the appointments related to a given object.
        /// </summary>
        /// <param name="context">An Object Context.</param>
        /// <param name="fromRootObject">The source object type.</param>
        /// <param name="fromUid">The source object Uid.</param>
        /// <param name="querySpecification">The query specifications (WHERE clause).</param>
        /// <param name="restrictedPatientInfo"> Restriction information for restricted patients. </param>
        /// <returns>A list of Uids of related appointments.</returns>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, 
            string querySpecification, cyviRix.FrameworkBO.Util.ChartAccess.RestrictedPatient restrictedPatientInfo)
        {
            // Stays empty when fromRootObject matches none of the three exact, case-sensitive
            // names.
            List<Guid> list = new List<Guid>();

            if (objectContext == null)
                objectContext = context;

            if (fromRootObject == "Patient")
            {
                // The {0} placeholder is filled by factory.Find with fromUid. querySpecification
                // is appended as raw text, so "X" gives "PatientUid = {0} AND X". It must not be
                // null, since its Length is read, and an empty string adds no filter.
                string queryString = "PatientUid = {0}";
                if (querySpecification.Length > 0)
                    queryString += " AND " + querySpecification;

                AppointmentFactory factory = new AppointmentFactory(objectContext);
                IEntityObjectList<Appointment> list2 = factory.Find(queryString, fromUid);
                foreach (Appointment entity in list2)
                    list.Add(entity.AppointmentUid);
            }
            else if (fromRootObject == "PatientCase")
            {
                // Same pattern as the Patient branch, but it filters on the patient case column.
                string queryString = "PatientCaseUid = {0}";
                if (querySpecification.Length > 0)
                    queryString += " AND " + querySpecification;

                AppointmentFactory factory = new AppointmentFactory(objectContext);
                IEntityObjectList<Appointment> list2 = factory.Find(queryString, fromUid);
                foreach (Appointment entity in list2)
                    list.Add(entity.AppointmentUid);
            }
            else if (fromRootObject == "Provider")
            {
                // Same pattern again, filtering on the provider column. Uids are added in the
                // order the factory returns the entities.
                string queryString = "ProviderUid = {0}";
                if (querySpecification.Length > 0)
                    queryString += " AND " + querySpecification;

                AppointmentFactory factory = new AppointmentFactory(objectContext);
                IEntityObjectList<Appointment> list2 = factory.Find(queryString, fromUid);
                foreach (Appointment entity in list2)
                    list.Add(entity.AppointmentUid);
            }

            return list;
        }
        //===========================================================
        //	PRIVATE METHODS
        //===========================================================
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Load an appointment record.
        /// </summary>
        /// <param name="context">An Object Context.</param>
        /// <param name="inAppointmentUid"> an appointment GUID.</param>
        /// <param name="fields">A list of field names of interest.</param>
        protected bool LoadData(ObjectContext context, Guid inAppointmentUid, string fields)
        {
            // An empty Guid stops here before any lookup, and the stored appointment field is left
            // as it was.
            if (inAppointmentUid == Guid.Empty)
                return false;

            if (objectContext == null)
                objectContext = context;

            // With UseContextObjects set, the appointment is resolved through GetLocalObject with
            // an AppointmentUid qualifier. No named load call is made.
            if (this.UseContextObjects)
            {
                FetchSpecification fs = new FetchSpecification(typeof(Appointment));
                fs.Qualifier = Qualifier.Format("AppointmentUid={0}", inAppointmentUid);
                appointment = objectContext.GetLocalObject<Appointment>(fs);
            }
            else
            {
                // Calls the named load "LoadAppointment" with the Guid and a false @bCheckOut
                // parameter. A null result makes LoadData return false.
                appointment = objectContext.GetObject<Appointment>
                    ("LoadAppointment", "@guid", inAppointmentUid,
                    "@bCheckOut", false);
            }

            if (appointment != null)
            {
                if (!this.UseContextObjects)
                {
                    // The returned list is not kept. This fetch only loads service-site entities
                    // for this appointment into objectContext before formatting begins, and it
                    // runs only on the named-load path.
                    ListServiceSiteFactory factory = new ListServiceSiteFactory(objectContext);
                    factory.FetchEntityList("LoadAppointmentForDocumentGeneration", "@AppointmentGuid", inAppointmentUid);
                }

                return true;
            }
            else
                return false;
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        protected void FormatElements()
        {
            // Dereferences appointment without a null check, so call it only after LoadData has
            // returned true.
            GetAppointmentInfo();
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
        private void GetAppointmentInfo()
        {
            // The related Status and Type objects are read only when their Uid is non-empty, so an
            // unset link writes no element at all.
            if (appointment.AppointmentStatusUid != Guid.Empty)
                FormatElement(FieldNames.AppointmentStatus.ToString(), appointment.AppointmentStatus.Name);

            if (appointment.AppointmentTypeUid != Guid.Empty)
                FormatElement(FieldNames.AppointmentType.ToString(), appointment.AppointmentType.Name);

            // appointment.AuthorizationCode (string)
            FormatElement(FieldNames.AppointmentAuthorizationCode.ToString(), appointment.AuthorizationCode);

            // appointment.CheckinDateTime (DateTime)
            if (appointment.CheckinDateTimeNull.HasValue)
                FormatDateNode(FieldNames.AppointmentCheckinDate.ToString(), appointment.CheckinDateTime);

            // appointment.DischargeDateTime (DateTime)
            if (appointment.DischargeDateTimeNull.HasValue)
                FormatDateNode(FieldNames.AppointmentDischargeDate.ToString(), appointment.DischargeDateTime);

            // appointment.EndDateTime (DateTime)
            if (appointment.EndDateTimeNull.HasValue)
                FormatDateNode(FieldNames.AppointmentEndDate.ToString(), appointment.EndDateTime);

            // Nested sources run only at the top level. They are marked NestedCall, and a nested
            // appointment source skips this block, so it never starts further sources.
            if (!NestedCall)
            {
                // Both the Uid and the loaded PatientCase must be present. The case elements are
                // written inline, between the date elements and the phone element.
                if (appointment.PatientCaseUid != Guid.Empty && appointment.PatientCase != null)
                {
                    CaseContentSource sc = new CaseContentSource();
                    sc.NestedCall = true;
                    // An empty prefix and null data and parameters are passed. Only the writer,
                    // context, field list and case Uid carry over.
                    sc.Load(writer, "", this.objectContext, fieldsRequested, appointment.PatientCaseUid, null, null);
                }
            }

            // The element name is built from the phone type. If MakeValidXMLName leaves "Home"
            // unchanged, this gives "AppointmentHomePhone".
            if (appointment.Phone != null)
                FormatElement("Appointment" + MakeValidXMLName(appointment.Phone.PhoneType) + "Phone", appointment.Phone.PhoneNumber);

            // appointment.Reason (string)
            FormatElement(FieldNames.AppointmentReason.ToString(), appointment.Reason);

            // One ProviderContentSource instance is reused for both providers. The prefixes
            // "ReferredBy" and "Appointment" keep their element names apart.
            if (!NestedCall)
            {
                ProviderContentSource pc = new ProviderContentSource();
                pc.NestedCall = true;

                // IsDBNullValue checks the column by name, so these strings must match the
                // Appointment column names exactly.
                if (!appointment.IsDBNullValue("ReferredbyProviderUid"))
                    pc.Load(writer, "ReferredBy", this.objectContext, fieldsRequested, appointment.ReferredbyProviderUid, null, null);

                if (!appointment.IsDBNullValue("ProviderUid"))
                    pc.Load(writer, "Appointment", this.objectContext, fieldsRequested, appointment.ProviderUid, null, null);

                PatientContentSource q = new PatientContentSource();
                q.NestedCall = true;
                if (!appointment.IsDBNullValue("PatientUid"))
                {
                    string orgFields;
                    // Replace swaps in a string of the same length. A requested field such as
                    // "ReferredByPhone" becomes "RefxxxxxxxPhone", which the patient source then
                    // receives in place of the original name.
                    if (!appointment.IsDBNullValue("ReferredbyProviderUid") && fieldsRequested != null)
                    {
                        // So Patient.ReferredBy* does not pick up referred by information from Appointment
                        orgFields = fieldsRequested.Replace("ReferredBy", "Refxxxxxxx");
                    }
                    else
                        orgFields = fieldsRequested;

                    // Without a referring provider, or when fieldsRequested is null, the patient
                    // source gets the field list unchanged.
                    q.Load(writer, "", this.objectContext, orgFields, appointment.PatientUid, null, null);
                }
            }

            // appointment.ReferringDate (DateTime)
            if (!appointment.IsDBNullValue("ReferringDate"))
                FormatDateNode(FieldNames.AppointmentReferringDate.ToString(), (DateTime)appointment.ReferringDate);

            // appointment.ServiceSiteUid
            if (appointment.ServiceSiteUid != Guid.Empty)
            {
                // FormalName is preferred, and Name is used when FormalName is empty. This branch
                // assumes ServiceSite is loaded whenever ServiceSiteUid is set.
                if (IsNotEmptyString(appointment.ServiceSite.FormalName))
                    FormatElement(FieldNames.AppointmentSiteName.ToString(), appointment.ServiceSite.FormalName);
                else
                    FormatElement(FieldNames.AppointmentSiteName.ToString(), appointment.ServiceSite.Name);

                // The site address elements are written with the "AppointmentSite" prefix.
                if (appointment.ServiceSite.Address != null)
                    FormatAddress("AppointmentSite", appointment.ServiceSite.Address);

                // Collects "Type: Number" for each written phone, in order Phone1 to Phone4 and
                // separated by spaces, for a single combined element.
                StringBuilder aps = new StringBuilder();
                // A phone qualifies only when it exists and has a non-empty number. Phone1 is also
                // written a second time, as AppointmentSiteMainPhone.
                if (appointment.ServiceSite.Phone1 != null && appointment.ServiceSite.Phone1.PhoneNumber != null && appointment.ServiceSite.Phone1.PhoneNumber.Length > 0)
                {
                    FormatElement("AppointmentSite" + MakeValidXMLName(appointment.ServiceSite.Phone1.PhoneType) + "Phone", appointment.ServiceSite.Phone1.PhoneNumber);
                    FormatElement("AppointmentSiteMainPhone", appointment.ServiceSite.Phone1.PhoneNumber);
                    // Unlike Phone2 to Phone4, this entry has no leading space, because it is
                    // always the first one appended.
                    aps.Append(appointment.ServiceSite.Phone1.PhoneType + ": " + appointment.ServiceSite.Phone1.PhoneNumber);
                }
                if (appointment.ServiceSite.Phone2 != null && appointment.ServiceSite.Phone2.PhoneNumber != null && appointment.ServiceSite.Phone2.PhoneNumber.Length > 0)
                {
                    FormatElement("AppointmentSite" + MakeValidXMLName(appointment.ServiceSite.Phone2.PhoneType) + "Phone", appointment.ServiceSite.Phone2.PhoneNumber);
                    aps.Append(" " + appointment.ServiceSite.Phone2.PhoneType + ": " + appointment.ServiceSite.Phone2.PhoneNumber);
                }
                if (appointment.ServiceSite.Phone3 != null && appointment.ServiceSite.Phone3.PhoneNumber != null && appointment.ServiceSite.Phone3.PhoneNumber.Length > 0)
                {
                    FormatElement("AppointmentSite" + MakeValidXMLName(appointment.ServiceSite.Phone3.PhoneType) + "Phone", appointment.ServiceSite.Phone3.PhoneNumber);
                    aps.Append(" " + appointment.ServiceSite.Phone3.PhoneType + ": " + appointment.ServiceSite.Phone3.PhoneNumber);
                }
                if (appointment.ServiceSite.Phone4 != null && appointment.ServiceSite.Phone4.PhoneNumber != null && appointment.ServiceSite.Phone4.PhoneNumber.Length > 0)
                {
                    FormatElement("AppointmentSite" + MakeValidXMLName(appointment.ServiceSite.Phone4.PhoneType) + "Phone", appointment.ServiceSite.Phone4.PhoneNumber);
                    aps.Append(" " + appointment.ServiceSite.Phone4.PhoneType + ": " + appointment.ServiceSite.Phone4.PhoneNumber);
                }
                // The combined element is written only when at least one phone qualified. Trim
                // removes the leading space when Phone1 was not written.
                if (aps.Length > 0)
                    FormatElement("AppointmentSiteAllPhone", aps.ToString().Trim());
            }

            // appointment.StartDateTime (DateTime)
            if (!appointment.IsDBNullValue("StartDateTime"))
                FormatDateNode(FieldNames.AppointmentStartDate.ToString(), appointment.StartDateTime);

            // ExternalID is written last, after the start date, so it is the final element this
            // source emits.
            if (!appointment.IsDBNullValue("ExternalID"))
                FormatElement(FieldNames.AppointmentExternalID.ToString(), appointment.ExternalID);
        }
    }
}
