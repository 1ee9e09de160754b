/*
 * Writes one patient case as XML for the document templates, using the element helpers of
 * ContentSourceBase. Navigate turns a Patient, Visit or Appointment uid into case uids, and Load
 * reads a case by uid and writes its fields through FormatElements. Output goes either into
 * another source's writer under its prefix or into this source's own document, which Save returns.
 * The context of the first Load is kept in objectContext and used by later loads and by the module
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// The patient-case section: number, name, dates, authorization code, notes and the names of
    /// the case's module forms.
    /// </summary>
    public class CaseContentSource : ContentSourceBase
    {
        /// <summary>
        /// Element names come from these members through ToString, so renaming a member changes the
        /// XML element the templates look for.
        /// </summary>
        public enum FieldNames
        {
            CaseNumber,
            CaseName,
            CaseStartDate,
            CaseEndDate,
            CaseAuthorizationCode,
            CaseNotes,
            CaseModules
        }

        /// <summary>
        /// Set by LoadData and read by FormatElements; each Load replaces it, so FormatElements
        /// runs only after LoadData has returned true.
        /// </summary>
        private PatientCase patientCase;

        public CaseContentSource()
            : base()
        {
        }

        /// <summary>Writes the case's elements into the caller's writer; nothing when the case is not found.</summary>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid inCaseUid, string data, string fieldParameters)
        {
            writer = inWriter;
            Prefix = prefix;
            // Only the first context is kept: a later Load of the same instance with another
            // context still reads from the first one.
            if (objectContext == null)
            {
                objectContext = context;
            }
            // An empty uid or a missing case writes nothing into the caller's writer.
            if (LoadData(objectContext, inCaseUid))
            {
                FormatElements();
            }
        }

        /// <summary>Writes a PatientCase element (PatientCaseUid attribute) holding the case's elements.</summary>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inCaseUid, string data, string fieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, inCaseUid))
            {
                // The document is started only after the case is found, so on a fresh instance a
                // missing case leaves writer null and Save returns "".
                InitializeOutput();
                writer.WriteStartElement("PatientCase");
                writer.WriteAttributeString("PatientCaseUid", inCaseUid.ToString());
                FormatElements();
                writer.WriteEndElement();
            }
        }

        public override string Save()
        {
            // After only a nested Load, writer is the caller's and TerminateOutput returns "",
            // since this source has no output of its own.
            if (writer == null)
            {
                return "";
            }
            return TerminateOutput();
        }

        /// <summary>
        /// The cases of a Patient (by start date), of a Visit or of an Appointment; an empty list for
        /// a restricted patient (AnyItemsRestricted is then set) and for other roots.
        /// </summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();
            // Checked before the root is looked at, so a restricted patient yields no case uids
            // from any root.
            if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedPatient)
            {
                AnyItemsRestricted = true;
                return uids;
            }
            switch (fromRootObject)
            {
                case "Patient":
                    // The cases of the patient come out with the earliest StartDate first.
                    uids.AddRange(new PatientCaseFactory(context).Find("PatientUid = {0}", fromUid)
                        .GetSortedList("StartDate", SortDirection.Ascending)
                        .Select(c => c.PatientCaseUid));
                    break;
                case "Visit":
                    Visit visit = new VisitFactory(context).FindObject(fromUid);
                    // A Guid.Empty PatientCaseUid means the visit has no case, and it is not added
                    // to the list.
                    if (visit != null && visit.PatientCaseUid != Guid.Empty)
                    {
                        uids.Add(visit.PatientCaseUid);
                    }
                    break;
                case "Appointment":
                    Appointment appointment = new AppointmentFactory(context).FindObject(fromUid);
                    if (appointment != null && appointment.PatientCaseUid != Guid.Empty)
                    {
                        uids.Add(appointment.PatientCaseUid);
                    }
                    break;
            }
            return uids;
        }

        private bool LoadData(ObjectContext context, Guid inCaseUid)
        {
            // An empty uid is rejected without any lookup.
            if (inCaseUid == Guid.Empty)
            {
                return false;
            }
            patientCase = UseContextObjects
                ? context.GetLocalObject<PatientCase>(inCaseUid)
                : new PatientCaseFactory(context).FindObject(inCaseUid);
            return patientCase != null;
        }

        private void FormatElements()
        {
            // Text fields are written only when not blank, and trimmed; Notes below is written
            // untrimmed, keeping its surrounding white space.
            if (IsNotEmptyString(patientCase.Number))
            {
                FormatElement(FieldNames.CaseNumber.ToString(), patientCase.Number.Trim());
            }
            if (IsNotEmptyString(patientCase.Name))
            {
                FormatElement(FieldNames.CaseName.ToString(), patientCase.Name.Trim());
            }
            if (patientCase.StartDate.HasValue)
            {
                FormatDateNode(FieldNames.CaseStartDate.ToString(), patientCase.StartDate.Value);
            }
            if (patientCase.EndDate.HasValue)
            {
                FormatDateNode(FieldNames.CaseEndDate.ToString(), patientCase.EndDate.Value);
            }
            if (IsNotEmptyString(patientCase.AuthorizationCode))
            {
                FormatElement(FieldNames.CaseAuthorizationCode.ToString(), patientCase.AuthorizationCode.Trim());
            }
            if (IsNotEmptyString(patientCase.Notes))
            {
                FormatElement(FieldNames.CaseNotes.ToString(), patientCase.Notes);
            }

            // The module forms of the case (its module data rows name the form layout), each once.
            List<string> modules = new List<string>();
            ListFormLayoutFactory layouts = new ListFormLayoutFactory(objectContext);
            foreach (PatientCaseModuleData moduleData in new PatientCaseModuleDataFactory(objectContext).Find("PatientCaseUid = {0}", patientCase.PatientCaseUid))
            {
                // Rows with no CaseTypeModuleUid are skipped without a lookup; each other row
                // looks up its layout by that uid.
                ListFormLayout layout = moduleData.CaseTypeModuleUid == Guid.Empty ? null : layouts.FindObject(moduleData.CaseTypeModuleUid);
                // Names are compared exactly, so rows naming layouts A, B and A again give the
                // list A, B, in order of first appearance.
                if (layout != null && IsNotEmptyString(layout.Name) && !modules.Contains(layout.Name))
                {
                    modules.Add(layout.Name);
                }
            }
            // The wrapper element is written only when there is at least one name; its List and
            // Item children carry no prefix.
            if (modules.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.CaseModules.ToString());
                FormatElementList(modules);
                writer.WriteEndElement();
            }
        }
    }
}
