/*
 * Writes a patient's care plan as XML elements. LoadData turns the uid into a patient and an as-of
 * date, and FormatElements then queries that patient's programs and the month's care-management
 * logs and writes them. The first Load writes into the caller's writer under a prefix. The second
 * starts its own output with a PatientCarePlan root, which Save returns as text. Both Loads keep
 * an object context that is already set and take the passed one only when none is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// The care-plan section of a patient, as of a visit (uid of a Visit) or of today (uid of a
    /// Patient): the patient's programs and the care-management time logged in that month.
    /// </summary>
    public class PatientCarePlanContentSource : ContentSourceBase
    {
        public enum FieldNames
        {
            CarePlanPrograms,
            CareManagementMinutes,
            CareManagementLog
        }

        private Guid patientUid;
        private DateTime asOfDate;

        public PatientCarePlanContentSource()
            : base()
        {
        }

        /// <summary>Writes the care plan into the caller's writer; nothing when neither a visit nor a patient has the uid.</summary>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid uid, string data, string fieldParameters)
        {
            // FormatElements writes through this writer and prefix, so both must be set before it
            // runs.
            writer = inWriter;
            Prefix = prefix;
            // A context set by an earlier load wins over the passed one, so later loads keep using
            // it.
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, uid))
            {
                FormatElements();
            }
        }

        /// <summary>Writes a PatientCarePlan element (PatientUid and AsOfDate attributes) holding the care plan.</summary>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid uid, string data, string fieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, uid))
            {
                // InitializeOutput sets up the output that writer writes to, and Save ends it
                // through TerminateOutput.
                InitializeOutput();
                writer.WriteStartElement("PatientCarePlan");
                writer.WriteAttributeString("PatientUid", patientUid.ToString());
                writer.WriteAttributeString("AsOfDate", asOfDate.ToString(dateFormatXml, CultureInfo.InvariantCulture));
                FormatElements();
                writer.WriteEndElement();
            }
        }

        public override string Save()
        {
            // When no writer was ever set, nothing was written, so the result is an empty string.
            if (writer == null)
            {
                return "";
            }
            return TerminateOutput();
        }

        /// <summary>The patient of a Patient or Visit (one care plan per patient); empty for a restricted patient or another root.</summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();
            if (fromRootObject != "Patient" && fromRootObject != "Visit")
            {
                return uids;
            }
            // For a restricted patient this yields no uids and flags the restriction instead of
            // loading anything.
            if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedPatient)
            {
                AnyItemsRestricted = true;
                return uids;
            }
            uids.Add(fromUid);
            return uids;
        }

        /// <summary>A visit uid gives its patient as of the visit date; a patient uid, the patient as of today.</summary>
        private bool LoadData(ObjectContext context, Guid uid)
        {
            if (uid == Guid.Empty)
            {
                return false;
            }
            // A visit is looked up first, so a uid that matches a visit never reaches the patient
            // lookup.
            Visit visit = UseContextObjects ? context.GetLocalObject<Visit>(uid) : new VisitFactory(context).FindObject(uid);
            if (visit != null)
            {
                patientUid = visit.PatientUid;
                // An undated visit falls back to today, and a visit whose PatientUid is empty
                // loads nothing.
                asOfDate = visit.VisitDate.HasValue ? visit.VisitDate.Value : DateTime.Today;
                return patientUid != Guid.Empty;
            }
            Patient patient = UseContextObjects ? context.GetLocalObject<Patient>(uid) : new PatientFactory(context).FindObject(uid);
            if (patient == null)
            {
                return false;
            }
            patientUid = patient.PersonUid;
            asOfDate = DateTime.Today;
            return true;
        }

        private void FormatElements()
        {
            // Distinct compares the trimmed names exactly, so names that differ only in case both
            // stay. The case-insensitive sort places them next to each other.
            List<string> programs = new RelPatientProgramFactory(objectContext).Find("PatientUid = {0}", patientUid)
                .Select(r => r.PatientProgram)
                .Where(p => p != null && IsNotEmptyString(p.Name))
                .Select(p => p.Name.Trim())
                .Distinct()
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // The programs element is left out entirely when the patient has no named program.
            if (programs.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.CarePlanPrograms.ToString());
                FormatElementList(programs);
                writer.WriteEndElement();
            }

            // The time logged in the calendar month of the as-of date, up to that date.
            DateTime monthStart = new DateTime(asOfDate.Year, asOfDate.Month, 1);
            // The window runs from the first of the as-of month to the end of the as-of day. For a
            // visit on the 15th at 10:00, it takes logs from the 1st up to midnight after the
            // 15th, so the visit's time of day cuts nothing off.
            List<PatientCareManagementLog> logs = new PatientCareManagementLogFactory(objectContext).Find("PatientUid = {0}", patientUid)
                .Where(l => l.LogDate >= monthStart && l.LogDate < asOfDate.Date.AddDays(1))
                .OrderBy(l => l.LogDate)
                .ToList();
            // With no logs in the window, neither the minute total nor the log table is written.
            if (logs.Count == 0)
            {
                return;
            }
            FormatElement(FieldNames.CareManagementMinutes.ToString(), logs.Sum(l => l.LogMinutes).ToString(CultureInfo.InvariantCulture));

            writer.WriteStartElement(Prefix + FieldNames.CareManagementLog.ToString());
            writer.WriteStartElement("Table");
            foreach (string header in new[] { "Date", "Minutes", "Provider" })
            {
                // Each of the three columns gets a Header element carrying the header text and a
                // Width of 33.
                FormatElementNoPrefix("Header", "", new List<string> { _fieldName, header, "Width", "33" });
            }
            PersonFactory persons = new PersonFactory(objectContext);
            foreach (PatientCareManagementLog log in logs)
            {
                // An empty provider uid skips the lookup. A missing person or a blank name prints
                // a single space, so every row keeps three columns.
                Person provider = log.ProviderUid == Guid.Empty ? null : persons.FindObject(log.ProviderUid);
                writer.WriteStartElement("Row");
                FormatElementNoPrefix("Column", log.LogDate.ToString(dateFormatNumbers, CultureInfo.InvariantCulture));
                FormatElementNoPrefix("Column", log.LogMinutes.ToString(CultureInfo.InvariantCulture));
                FormatElementNoPrefix("Column", provider == null || !IsNotEmptyString(provider.FullName) ? " " : provider.FullName);
                writer.WriteEndElement();
            }
            // These close Table first and then the CareManagementLog element opened above it.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
