using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// The patient history section: the history comment and its addenda, one table per history
    /// group (allergies…), the problem lists, the health maintenance rules that are due, the vitals
    /// flow sheets and the immunizations, as of a date. Loaded for a patient, as of the visit's
    /// completion (or now); for a visit (its uid, or &lt;WithinVisit&gt;uid&lt;/WithinVisit&gt; in the field
    /// parameters, as the visit note passes it), as of the visit's date, with the before-visit lists.
    /// </summary>
    public partial class HistoryContentSource : ContentSourceBase
    {
        /// <summary>Element names (before the Prefix); a history group's table is under the group's name made an element name.</summary>
        public enum FieldNames
        {
            HistoryComment,
            HistoryCommentAddendumNotes,
            Header,
            Row,
            Column,
            ProblemHistory,
            ActiveProblems,
            ActiveProblemsBeforeVisit,
            ProblemHistoryBeforeVisit,
            HealthMaintenanceRules,
            HealthMaintenanceRule,
            VitalsFlowMetric,
            VitalsFlow,
            ImmunizationHistory
        }

        #region fields

        /// <summary>Items dated after this date are not part of the history.</summary>
        private DateTime asOfDate;

        /// <summary>The completion date of the visit the history is printed for; later edits are shown as addenda.</summary>
        private DateTime? visitCompletedDate;

        private bool withinVisit;
        private string requestedFields;
        private Guid patientUid;

        private IEntityObjectList<PatientHistoryComment> commentList;
        private IEntityObjectList<PatientHistory> patientHistoryList;
        private List<ListHistoryGroup> historyGroups = new List<ListHistoryGroup>();
        private IEntityObjectList<PatientProblemDiagnosisHistory> problemList;
        private IEntityObjectList<PatientHMRule> hmRules;
        private IEntityObjectList<ObservationOrder> ooVitals;
        private ObservationDefaultSetting custObsDefaultSetting;
        private IEntityObjectList<ViewObservationCustomSetting> custObsItems;
        private bool observationDefaultSettingError;
        private List<ImmunizationHistory> immunizationList;

        /// <summary>
        /// The column of each vital (by observation item) in a vitals row, and the titles of the rows;
        /// the default titles follow the offsets of InitializeWorkareas (title 0 heads the first column).
        /// </summary>
        private Dictionary<Guid, int> offsets = new Dictionary<Guid, int>();
        private string[] titles;
        private readonly string[] defaultTitles =
        {
            "Vital", "Weight", "Height", "BMI", "Temperature", "Respiration Rate", "Heart Rate",
            "Blood Pressure", "Blood Pressure 2", "Head Circumference", "SpO2", "Waist"
        };

        #endregion fields

        /// <summary>A history as of now (or as of the visit it is loaded for).</summary>
        public HistoryContentSource()
            : this(null)
        {
        }

        /// <summary>A history printed for a visit completed on visitCompletedDate (null: not completed).</summary>
        public HistoryContentSource(DateTime? visitCompletedDate)
            : base()
        {
            this.visitCompletedDate = visitCompletedDate;
        }

        /// <summary>The visit the history is loaded within (Guid.Empty for none).</summary>
        public Guid WithinVisit { get; private set; }

        #region content source contract

        /// <summary>Writes the history's elements into the caller's writer; nothing when neither a patient nor a visit has the uid.</summary>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid uid, string data, string fieldParameters)
        {
            writer = inWriter;
            Prefix = prefix;
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, uid, fieldsRequestedDocument, fieldParameters))
            {
                FormatElements();
            }
        }

        /// <summary>Writes a History element (PatientUid attribute) holding the history's elements.</summary>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid uid, string data, string fieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, uid, fieldsRequestedDocument, fieldParameters))
            {
                InitializeOutput();
                writer.WriteStartElement("History");
                writer.WriteAttributeString("PatientUid", patientUid.ToString());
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

        /// <summary>One history per Patient or Visit (the uid itself); empty for a restricted patient (AnyItemsRestricted is then set) or another root.</summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo)
        {
            List<Guid> uids = new List<Guid>();
            if (fromRootObject != "Patient" && fromRootObject != "Visit")
            {
                return uids;
            }
            if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedPatient)
            {
                AnyItemsRestricted = true;
                return uids;
            }
            uids.Add(fromUid);
            return uids;
        }

        #endregion content source contract

        #region loading

        private bool LoadData(ObjectContext context, Guid uid, string fields, string fieldParameters)
        {
            if (uid == Guid.Empty)
            {
                return false;
            }
            Visit visit = null;
            Patient patient = UseContextObjects ? context.GetLocalObject<Patient>(uid) : new PatientFactory(context).FindObject(uid);
            if (patient == null)
            {
                visit = UseContextObjects ? context.GetLocalObject<Visit>(uid) : new VisitFactory(context).FindObject(uid);
                if (visit == null)
                {
                    return false;
                }
            }
            patientUid = patient != null ? patient.PersonUid : visit.PatientUid;
            requestedFields = fields;

            Match within = Regex.Match(fieldParameters ?? string.Empty, "<WithinVisit>([^<]+)</WithinVisit>");
            Guid withinUid;
            if (within.Success && Guid.TryParse(within.Groups[1].Value, out withinUid) && (visit == null || visit.VisitUid != withinUid))
            {
                visit = UseContextObjects ? context.GetLocalObject<Visit>(withinUid) : new VisitFactory(context).FindObject(withinUid);
            }
            if (visit != null)
            {
                withinVisit = true;
                WithinVisit = visit.VisitUid;
                asOfDate = visit.VisitDate.HasValue ? visit.VisitDate.Value : DateTime.Now;
                if (!visitCompletedDate.HasValue)
                {
                    visitCompletedDate = visit.CompletedDateNull;
                }
            }
            else
            {
                asOfDate = visitCompletedDate ?? DateTime.Now;
            }

            if (NeedsHistoryComment())
            {
                commentList = new PatientHistoryCommentFactory(context).Find("PatientUid = {0}", patientUid)
                    .GetSortedList("ActiveDate", SortDirection.Descending);
            }
            patientHistoryList = ToEntityList(new PatientHistoryFactory(context).Find("PatientUid = {0}", patientUid)
                .GetSortedList("LastModifiedDate", SortDirection.Descending)
                .Where(h => !h.ActiveDate.HasValue || h.ActiveDate.Value <= asOfDate));
            historyGroups = new ListHistoryGroupFactory(context).FindAllObjects()
                .Where(g => g.HistoryGroupUid != SystemGuid.HistoryGroupImmunizationHistory && IsNotEmptyString(g.Name))
                .OrderBy(g => g.DisplayOrder)
                .ToList();
            if (NeedsField(fields, "Problem"))
            {
                problemList = new PatientProblemDiagnosisHistoryFactory(context).Find("PatientUid = {0}", patientUid)
                    .GetSortedList("Name", SortDirection.Ascending);
            }
            if (NeedsHealthMaintenanceInfo())
            {
                hmRules = new PatientHMRuleFactory(context).Find("PatientUid = {0}", patientUid);
            }
            if (NeedsVitalsInfo())
            {
                ooVitals = ToEntityList(new ObservationOrderFactory(context).Find("PatientUid = {0}", patientUid)
                    .Where(o => o.ObservationValueObservationOrder.Any(v => v.IsVitals)
                        && ((withinVisit && o.VisitUid == WithinVisit) || o.ExtractDateTime <= asOfDate)));
                custObsDefaultSetting = new ObservationDefaultSettingFactory(context).FindAllObjects().FirstOrDefault();
                observationDefaultSettingError = custObsDefaultSetting == null;
                custObsItems = observationDefaultSettingError ? null : new ViewObservationCustomSettingFactory(context).FindAllObjects();
            }
            if (NeedsImmunizationHistory())
            {
                immunizationList = new ImmunizationHistoryFactory(context).Find("PatientUid = {0}", patientUid)
                    .OrderByDescending(i => i.AdministeredDateTime.DateTime)
                    .ThenBy(i => i.VaccineName)
                    .ToList();
            }
            return true;
        }

        private static IEntityObjectList<T> ToEntityList<T>(IEnumerable<T> items)
        {
            IEntityObjectList<T> list = ObjectContext.EntityMapFactory.CreateEntityList<T>();
            foreach (T item in items)
            {
                list.Add(item);
            }
            return list;
        }

        #endregion loading

        #region elements

        private void FormatElements()
        {
            GetPatientHistoryComment(commentList);
            foreach (ListHistoryGroup group in historyGroups)
            {
                string name = MakeValidXMLNameRemoveSpaces(group.Name.Trim());
                if (NeedsField(requestedFields, name) && patientHistoryList.Any(h => h.HistoryGroupUid == group.HistoryGroupUid))
                {
                    writer.WriteStartElement(Prefix + name);
                    GatherHistoryTable(patientHistoryList, group.HistoryGroupUid);
                    writer.WriteEndElement();
                }
            }
            if (problemList != null)
            {
                FormatPatientProblems();
            }
            GetHealthMaintenanceInfo();
            GetVitalsInfo();
            GetImmunizationHistory();
        }

        /// <summary>A history item is left out when the caller's restrictions restrict it (or the whole patient).</summary>
        private bool IsRestrictedPatientHistoryUid(Guid patientHistoryUid)
        {
            return RestrictedPatient != null && RestrictedPatient.IsRestrictedPatientHistoryUid(patientHistoryUid);
        }

        private bool NeedsHistoryComment()
        {
            return NeedsField(requestedFields, FieldNames.HistoryComment.ToString());
        }

        private bool NeedsHealthMaintenanceInfo()
        {
            return NeedsField(requestedFields, "HealthMaintenance");
        }

        private bool NeedsVitalsInfo()
        {
            return NeedsField(requestedFields, "VitalsFlow");
        }

        private bool NeedsImmunizationHistory()
        {
            return NeedsField(requestedFields, FieldNames.ImmunizationHistory.ToString());
        }

        #endregion elements
    }
}
