/*
 * Turns one visit into XML elements for a note document, and lists the visits reachable from a
 * patient, case, appointment or visit. Navigate yields visit uids; either Load then calls
 * LoadData, which reads the visit, primes the cached Needs* answers with the real field list and
 * fills the shared fields (orders, vitals, services, referrals, co-signers, medications) that only
 * needed blocks use. The formatting methods read those fields and the cached answers and write
 * through the shared writer, so they must run only after LoadData has returned true. Save hands
 * back the text of a writer this source started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects;
using FrameworkBO.Util.DataFormatters.ContentSourceFormatters;
using FrameworkBO.Util.DataFormatters.ContentSourceFormatters.FormatterDtos;
using FrameworkBO.Util.Observation;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// The visit note ("Visit" document source): status, dates, signatures, the note's comment
    /// sections with their addenda, diagnoses, services, medications, vitals, orders and results,
    /// and the nested patient, provider, appointment, history and case sections. Load reads the
    /// visit and, once, which blocks the requested fields need (the Needs* answers are cached);
    /// FormatElements (first part) writes them.
    /// </summary>
    public partial class VisitContentSource : ContentSourceBase
    {
        /// <summary>
        /// Element names (before the Prefix). A block is written when the field list names one of
        /// its fields; a section with a text and a list writes FormattedText and FormattedList.
        /// </summary>
        public enum FieldNames
        {
            /// <summary>
            /// Each member's ToString() is the element name written and the name the field list is
            /// matched on, so renaming a member changes both the output and which requests select
            /// it.
            /// </summary>
            VisitStatus,
            VisitSavedDate,
            VisitDate,
            VisitCompletedDate,
            ClinicalNoteType,
            Historian,
            MedicalDecisionMaking,
            GeneralComment,
            VisitServiceSiteName,
            VisitServiceSitePhones,
            VisitProviderSignature,
            VisitApprovalStatus,
            VisitCosignApprovalStatus,
            VisitCosignerSignature,
            NextAppointmentDate,
            NextAppointmentProvider,
            NextAppointmentSite,
            NextAppointmentsListAll,
            CCHPI,
            CCPhrase,
            CCHPIClause,
            OtherCC,
            CCComment,
            CCAddendumNotes,
            CCPhraseNotes,
            HPIComment,
            HPIAddendumNotes,
            InternalNotes,
            ROSParagraph,
            ROSParagraphComplaintsOnly,
            ROSParagraphDeniesOnly,
            ROSComment,
            ROSAddendumNotes,
            PE,
            PEAbnormalParagraph,
            PEComment,
            PEAddendumNotes,
            DX,
            DXWithCodes,
            DXComment,
            DxAddendumNotes,
            DXAssociationParagraph,
            DSMIVDX,
            RX,
            RXDetail,
            RXNoAssociation,
            RXShort,
            RXShortWithAssociation,
            RXWithTracking,
            RXComment,
            RXCommentAddendumNotes,
            RxAddendumNotes,
            ActiveMedicationBeforeVisit,
            ActiveMedicationBeforeVisitShort,
            ActiveMedicationBeforeVisitWithAssociations,
            ActiveMedicationBeforeVisitShortWithAssociations,
            MedicationDiscontinuedInVisit,
            ServicesOrdered,
            ServicesOrderedWithCodes,
            ServicesOrderedComment,
            SOAddendumNotes,
            SODxAssociations,
            SOResults,
            ServicesOrderedHistory,
            ServicesPerformed,
            ServicesPerformedWithCodes,
            ServicesPerformedComment,
            SPAddendumNotes,
            SPDxAssociations,
            SPEandMComment,
            SPResults,
            ServicesPerformedHistory,
            ABNProcedures,
            ReimbursementRuleServicesParagraph,
            ReimbursementRuleServicesCodesAndReasons,
            ReviewOfHistoryParagraph,
            PrintDate,
            VisitActionItems,
            ActivitySinceLastVisit,
            PlanComment,
            PlanParagraph,
            PatientInstruction,
            PatientInstructionAddendumNotes,
            ReturnVisitTime,
            ArticulatedPlanText,
            VitalsComment,
            VitalsAddendumNotes,
            VisitAttachments,
            AttachmentsToVisitList,
            VisitConfidentialNote,
            ResultTracking,
            ResultsAssociatedThisVisit,
            ObservationValues,
            AssessmentForms,
            VisitAccountPrimaryInsurance,
            VisitAccountSecondaryInsurance,
            VisitReferredTo,
            ReferToProviders,
            /// <summary>
            /// These two are never requested on their own: FormatTextAndList writes them as the
            /// children of every text-and-list block.
            /// </summary>
            FormattedText,
            FormattedList
        }

        #region fields

        /// <summary>
        /// Set by LoadData; every formatting method dereferences it without a null check.
        /// </summary>
        private Visit visit;
        /// <summary>
        /// The raw field list from the last LoadData; NeedsField tests, the next-appointment
        /// DynamicId search and the nested provider loads all read it.
        /// </summary>
        private string requestedFields;
        /// <summary>
        /// Searched by GetVisitConfidentialInfo for the current user and passed unchanged to the
        /// ReferTo provider loads.
        /// </summary>
        private string fieldParameters;

        /// <summary>fieldParameters with &lt;WithinVisit&gt;visit uid&lt;/WithinVisit&gt;: tells a nested history source which visit it is in.</summary>
        private string extendedFieldParameters;
        /// <summary>
        /// A copy of the base RestrictedPatient property, taken at each LoadData.
        /// </summary>
        private RestrictedPatient restrictedPatient;
        /// <summary>
        /// Read once per LoadData; the second argument is the negation of UseContextObjects.
        /// </summary>
        private PracticeSettings practiceSettings;

        /// <summary>The provider relationships made in the visit, and the uids of the providers the patient is referred to.</summary>
        private List<PatientProviderRelationship> relations;
        /// <summary>
        /// Distinct provider uids, in the order of their first relationship; null when no referral
        /// field was requested, which FormatReferToProviders treats as no referrals.
        /// </summary>
        private List<Guid> referrals;

        /// <summary>The co-signatures of the visit, oldest first.</summary>
        private List<VisitCosigner> cosigners;

        /// <summary>The services of the visit (not deleted), each with the diagnosis it is for.</summary>
        private List<VisitProcedure> vpDxes = new List<VisitProcedure>();

        /// <summary>The orders of the visit (vitals left out), and those of them that have a result.</summary>
        private List<ObservationOrder> orderList = new List<ObservationOrder>();
        /// <summary>
        /// The subset of orderList with a ResultDateTime, still in order-date order, so
        /// ResultDateTime.Value is always present for its items.
        /// </summary>
        private List<ObservationOrder> associatedOrderList = new List<ObservationOrder>();
        /// <summary>
        /// Left null unless NeedsAssessments is true; otherwise sorted by DisplayOrder.
        /// </summary>
        private IEntityObjectList<VisitAssessmentForm> assessments;
        /// <summary>
        /// Left null unless NeedsRXTracking is true.
        /// </summary>
        private List<ViewVisitMedication> rxTrackingList;

        /// <summary>The patient's medications not prescribed in this visit, and the SIGs discontinued on the visit's date.</summary>
        private List<RelPatientMedication> medsNotThisVisit = new List<RelPatientMedication>();
        /// <summary>
        /// Left null unless a medication block was requested.
        /// </summary>
        private List<MedicationSIG> medsDiscontinuedThisVisit;
        /// <summary>
        /// DateTime.MinValue stands for "no date": the patient has no NoMedicationsDate or no
        /// medication block was requested.
        /// </summary>
        private DateTime activeDateNoMeds = DateTime.MinValue;

        /// <summary>The vital signs taken in the visit, and their names by observation item.</summary>
        private List<ObservationValue> visitVitals = new List<ObservationValue>();
        /// <summary>
        /// Keyed by observation item; holds the first non-empty name met in visitVitals, which is
        /// sorted newest first, so the newest order's name wins.
        /// </summary>
        private Dictionary<Guid, string> standaloneVitals = new Dictionary<Guid, string>();

        #endregion fields

        public VisitContentSource()
            : base()
        {
        }

        #region content source contract

        /// <summary>Writes the visit's elements into the caller's writer; nothing when the visit is not found.</summary>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid inVisitUid, string data, string inFieldParameters)
        {
            // No wrapping element and no InitializeOutput here: the elements go straight into the
            // caller's open writer under the given prefix.
            writer = inWriter;
            Prefix = prefix;
            // The context is kept from the first Load only; a reused source ignores the context of
            // later calls.
            if (objectContext == null)
            {
                objectContext = context;
            }
            // When the visit is missing or the uid is empty nothing at all is written into the
            // caller's writer.
            if (LoadData(objectContext, inVisitUid, fieldsRequestedDocument, inFieldParameters))
            {
                FormatElements();
            }
        }

        /// <summary>Writes a Visit element (VisitUid attribute) holding the visit's elements.</summary>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inVisitUid, string data, string inFieldParameters)
        {
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (LoadData(objectContext, inVisitUid, fieldsRequestedDocument, inFieldParameters))
            {
                // Output is started only after the visit is found, so a missing visit leaves the
                // writer as it was and Save then returns an empty string if none existed.
                InitializeOutput();
                writer.WriteStartElement("Visit");
                writer.WriteAttributeString("VisitUid", visit.VisitUid.ToString());
                FormatElements();
                writer.WriteEndElement();
            }
        }

        public override string Save()
        {
            // A null writer means nothing was started, for example when the visit was not found on
            // the first self-contained Load.
            if (writer == null)
            {
                return "";
            }
            return TerminateOutput();
        }

        /// <summary>
        /// The visits of a Patient (newest first; querySpecification, when given, is ANDed to the
        /// filter), of a PatientCase or an Appointment, or the Visit itself. Private and struck-out
        /// visits are left out unless the RPN options show them; restricted visits are left out and
        /// set AnyItemsRestricted.
        /// </summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo)
        {
            // The column of Visit that links to the root object; any other root yields an empty
            // list without a query.
            string owner;
            switch (fromRootObject)
            {
                case "Patient":
                    owner = "PatientUid";
                    break;
                case "PatientCase":
                    owner = "PatientCaseUid";
                    break;
                case "Appointment":
                    owner = "AppointmentUid";
                    break;
                case "Visit":
                    owner = "VisitUid";
                    break;
                default:
                    return new List<Guid>();
            }
            // Example: root "PatientCase" with querySpecification "X = 1" gives "PatientCaseUid =
            // {0} AND X = 1", with fromUid bound to {0}; the specification is appended as plain
            // text.
            string queryString = owner + " = {0}";
            if (!string.IsNullOrEmpty(querySpecification))
            {
                queryString += " AND " + querySpecification;
            }

            List<Guid> list = new List<Guid>();
            // Sorting by VisitDate descending makes the returned uids newest first.
            foreach (Visit found in new VisitFactory(context).Find(queryString, fromUid).GetSortedList("VisitDate", SortDirection.Descending))
            {
                // The type filter runs before the restriction check, so a hidden private or
                // struck-out visit never sets AnyItemsRestricted, even when it is restricted.
                if ((found.VisitTypeUid == SystemGuid.VisitType_Private && !rpnOptions.ShowPrivateVisits)
                    || (found.VisitTypeUid == SystemGuid.VisitType_StrikeOut && !rpnOptions.ShowStruckOutVisits))
                {
                    continue;
                }
                // A restricted visit is dropped but flags AnyItemsRestricted so the caller can
                // tell items were withheld.
                if (restrictedPatientInfo != null && restrictedPatientInfo.IsRestrictedVisitUid(found.VisitUid))
                {
                    AnyItemsRestricted = true;
                    continue;
                }
                list.Add(found.VisitUid);
            }
            return list;
        }

        #endregion content source contract

        #region loading

        /// <summary>
        /// Reads the visit, answers once every Needs* test from the field list (later calls pass no
        /// list and get these answers) and reads the lists of the blocks that are needed.
        /// </summary>
        private bool LoadData(ObjectContext context, Guid inVisitUid, string fields, string inFieldParameters)
        {
            // An empty uid is rejected without a lookup; the caller then writes nothing.
            if (inVisitUid == Guid.Empty)
            {
                return false;
            }
            // UseContextObjects reads the visit from objects already in the context rather than
            // querying the factory.
            visit = UseContextObjects ? context.GetLocalObject<Visit>(inVisitUid) : new VisitFactory(context).FindObject(inVisitUid);
            if (visit == null)
            {
                return false;
            }
            requestedFields = fields;
            fieldParameters = inFieldParameters;
            // Example: parameters "<A/>" give "<A/><WithinVisit>uid</WithinVisit>"; null
            // parameters concatenate as empty, giving just the WithinVisit element.
            extendedFieldParameters = inFieldParameters + "<WithinVisit>" + visit.VisitUid + "</WithinVisit>";
            restrictedPatient = RestrictedPatient;
            practiceSettings = PracticeSettings.GetPracticeSettings(context, !UseContextObjects);

            // Every undeleted order of the visit, newest ExtractDateTime first, flattened to its
            // values and kept only where the value is a vital; this order makes the first value
            // seen per item the latest one, which GetVitalsInfoNewWay relies on.
            visitVitals = new ObservationOrderFactory(context).Find("VisitUid = {0}", visit.VisitUid)
                .GetSortedList("ExtractDateTime", SortDirection.Descending)
                .Where(o => !o.IsDelete)
                .SelectMany(o => o.ObservationValueObservationOrder)
                .Where(v => v.IsVitals)
                .ToList();
            // Rebuilt on every load so names from a previous visit do not carry over.
            standaloneVitals = new Dictionary<Guid, string>();
            foreach (ObservationValue value in visitVitals)
            {
                // A vital whose values all have empty names never gets an entry and so is never
                // written.
                if (IsNotEmptyString(value.Name) && !standaloneVitals.ContainsKey(value.ObservationItemUid))
                {
                    standaloneVitals.Add(value.ObservationItemUid, value.Name.Trim());
                }
            }

            // The first answer with the field list is the one every later call gets.
            NeedsField(fields, "VisitServiceSite");
            // The results are discarded here; each call is made only for the answer it caches.
            NeedsProvider(fields);
            NeedsRenderingProvider(fields);
            NeedsReferringProvider(fields);
            NeedsAppointment(fields);
            NeedsNextAppointment(fields);
            NeedsNextAppointmentAll(fields);
            NeedsCCHPI(fields);
            NeedsROS(fields);
            NeedsPE(fields);
            NeedsDX(fields);
            NeedsRX(fields);
            NeedsPlan(fields);
            NeedsVitals(fields);
            NeedsAttachments(fields);
            NeedsABNProcedures(fields);
            NeedsServicesHistory(fields);
            NeedsReimbursementRules(fields);
            NeedsConfidentialNote(fields);
            NeedsVisitAccountFields(fields);
            NeedsSO(fields);
            NeedsSP(fields);
            // The non-short-circuit | runs every test so each answer is cached even when an
            // earlier one is already true.
            bool referTo = NeedsReferToProviders(fields) | NeedsField(fields, FieldNames.VisitReferredTo.ToString());
            // Again |, not ||: all three result tests must be asked with the real list.
            bool orders = NeedsResults(fields) | NeedsVisitAssociatedResults(fields) | NeedsObservationResults(fields);
            // Same reason for |: both medication tests are primed.
            bool medications = NeedsActiveMedsBeforeVisit(fields) | NeedsDiscontinuedMedsInVisit(fields);

            // Loaded whatever was requested, since diagnoses, ABN, reimbursement and service
            // blocks all read it; deleted services are dropped here once.
            vpDxes = new VisitProcedureFactory(context).Find("VisitUid = {0}", visit.VisitUid).Where(p => !p.IsDelete).ToList();

            // Relationships are read only when ReferToProviders or VisitReferredTo is requested.
            if (referTo)
            {
                relations = new PatientProviderRelationshipFactory(context).Find("VisitUid = {0}", visit.VisitUid).ToList();
                referrals = GetReferredToRelations(relations).Select(r => r.ProviderUid).Distinct().ToList();
            }

            // Only co-signatures with a CosignedDate are kept, oldest first, so FormatCosignFields
            // can read CosignedDate.Value.
            if (NeedsSignatures(fields))
            {
                cosigners = new VisitCosignerFactory(context).Find("VisitUid = {0}", visit.VisitUid)
                    .Where(c => c.CosignedDate.HasValue)
                    .OrderBy(c => c.CosignedDate.Value)
                    .ToList();
            }

            if (orders)
            {
                // Deleted orders and any order holding even one vital value are left out; ordering
                // by the nullable OrderDateTime puts orders without a date first.
                orderList = new ObservationOrderFactory(context).Find("VisitUid = {0}", visit.VisitUid)
                    .Where(o => !o.IsDelete && !o.ObservationValueObservationOrder.Any(v => v.IsVitals))
                    .OrderBy(o => o.OrderDateTime)
                    .ToList();
                // Derived from orderList, so it shares its filtering and order.
                associatedOrderList = orderList.Where(o => o.ResultDateTime.HasValue).ToList();
            }

            if (NeedsAssessments(fields))
            {
                assessments = new VisitAssessmentFormFactory(context).Find("VisitUid = {0}", visit.VisitUid)
                    .GetSortedList(VisitAssessmentForm.FieldNames.DisplayOrder, SortDirection.Ascending);
            }

            if (NeedsRXTracking(fields))
            {
                // The visit's own medication uids; the tracking view is then read in full and kept
                // only where its RelVisitMedicationUid is one of them.
                HashSet<Guid> prescribed = new HashSet<Guid>(visit.RelVisitMedicationVisit.Select(m => m.RelVisitMedicationUid));
                rxTrackingList = new ViewVisitMedicationFactory(context).FindAllObjects().Where(t => prescribed.Contains(t.RelVisitMedicationUid)).ToList();
            }

            if (medications)
            {
                // One read of the patient's medications feeds both lists below.
                List<RelPatientMedication> patientMeds = new RelPatientMedicationFactory(context).Find("PatientUid = {0}", visit.PatientUid).ToList();
                // Excludes medications entered from this visit or tied to a visit medication of
                // this visit; sorting by full SIG text puts those without a SIG first.
                medsNotThisVisit = patientMeds
                    .Where(m => m.EnteredFromVisitUid != visit.VisitUid && (m.RelVisitMedication == null || m.RelVisitMedication.VisitUid != visit.VisitUid))
                    .OrderBy(m => m.MedicationSIG == null ? null : m.MedicationSIG.FullTextSIG)
                    .ToList();
                // A SIG counts as discontinued in this visit when it has a discontinue reason and
                // its discontinue record falls on the visit's calendar day; an undated visit gives
                // none, and Distinct drops repeats.
                medsDiscontinuedThisVisit = patientMeds
                    .Select(m => m.MedicationSIG)
                    .Where(s => s != null && s.DiscontinueReasonUid != Guid.Empty && s.DiscontinueRecordDate.HasValue && visit.VisitDate.HasValue
                        && s.DiscontinueRecordDate.Value.Date == visit.VisitDate.Value.Date)
                    .Distinct()
                    .ToList();
                Patient patient = visit.Patient;
                // MinValue when the patient or its NoMedicationsDate is missing.
                activeDateNoMeds = patient != null && patient.NoMedicationsDate.HasValue ? patient.NoMedicationsDate.Value : DateTime.MinValue;
            }
            // True once the visit exists, even when no block list was loaded.
            return true;
        }

        #endregion loading

        #region NeedsBlocks without a field list

        // The answers cached by LoadData (see the Needs* tests of the third part).
        private bool NeedsProvider() => NeedsProvider(null);
        /// <summary>
        /// These pass null and so depend on LoadData having asked the same test with the real list
        /// first.
        /// </summary>
        private bool NeedsRenderingProvider() => NeedsRenderingProvider(null);
        private bool NeedsReferringProvider() => NeedsReferringProvider(null);
        private bool NeedsReferToProviders() => NeedsReferToProviders(null);
        private bool NeedsAppointment() => NeedsAppointment(null);
        private bool NeedsABNProcedures() => NeedsABNProcedures(null);
        private bool NeedsVisitAssociatedResults() => NeedsVisitAssociatedResults(null);
        private bool NeedsObservationResults() => NeedsObservationResults(null);
        private bool NeedsRX() => NeedsRX(null);
        private bool NeedsActiveMedsBeforeVisit() => NeedsActiveMedsBeforeVisit(null);
        private bool NeedsDiscontinuedMedsInVisit() => NeedsDiscontinuedMedsInVisit(null);

        #endregion NeedsBlocks without a field list

        #region comment sections

        /// <summary>The visit's general comment (its last text).</summary>
        private void FormatGeneralComment()
        {
            // Tested directly against the stored list rather than a cached Needs* answer; with no
            // addendum name, no addenda are written.
            if (NeedsField(requestedFields, FieldNames.GeneralComment.ToString()))
            {
                // Converting HTML to text before the repeat check means two versions differing
                // only in markup count as the same.
                FormatVisitComments(visit, c => StringConverts.ConvertHtmlToText(c.GeneralCommentHTML), FieldNames.GeneralComment.ToString(), null);
            }
        }

        /// <summary>Chief complaint and history of present illness.</summary>
        private void GetCCInfo()
        {
            if (NeedsCCHPI(null))
            {
                // Two sections of one block: the plain CC comment and the HPI comment converted
                // from HTML, each with its own addenda.
                FormatVisitComments(visit, c => c.CCComment, FieldNames.CCComment.ToString(), FieldNames.CCAddendumNotes.ToString());
                FormatVisitComments(visit, c => StringConverts.ConvertHtmlToText(c.HpiCommentHTML), FieldNames.HPIComment.ToString(), FieldNames.HPIAddendumNotes.ToString());
            }
        }

        private void GetROSInfo()
        {
            if (NeedsROS(null))
            {
                // Written only when the cached ROS answer is true.
                FormatVisitComments(visit, c => c.RosComment, FieldNames.ROSComment.ToString(), FieldNames.ROSAddendumNotes.ToString());
            }
        }

        /// <summary>
        /// Takes the visit to read from, so the exam text and the completed check come from
        /// examVisit rather than the loaded visit.
        /// </summary>
        private void GetPEInfo(Visit examVisit)
        {
            if (NeedsPE(null))
            {
                FormatVisitComments(examVisit, c => c.PEComment, FieldNames.PEComment.ToString(), FieldNames.PEAddendumNotes.ToString());
            }
        }

        /// <summary>
        /// One comment section of the note, as GetRxInfo writes the RX comment: the comments (by
        /// display order, a repeat of the one before dropped) give the current text under
        /// commentName and, on a completed visit, the list of every version under addendumName.
        /// </summary>
        private void FormatVisitComments(Visit commentVisit, Func<VisitComment, string> text, string commentName, string addendumName)
        {
            // Five entries per kept comment in fixed order: text, uid string, last modifier uid,
            // last modified date, and whether its DisplayOrder is 1; the base Process* methods
            // read them in that grouping, so adding an entry changes both readers.
            Queue qComment = new Queue();
            // Only the previous kept text is compared: texts A, A, B keep A and B, while A, B, A
            // keep all three.
            string prevComment = "";
            foreach (VisitComment comment in commentVisit.VisitCommentVisit.GetSortedList("DisplayOrder", SortDirection.Ascending))
            {
                string value = text(comment);
                // Empty or null text skips a comment entirely, which is how callers filter
                // comments by returning null.
                if (IsNotEmptyString(value) && !SameText(prevComment, value))
                {
                    prevComment = value;
                    qComment.Enqueue(value);
                    qComment.Enqueue(comment.VisitCommentUid.ToString());
                    qComment.Enqueue(comment.LastModifiedByUid);
                    qComment.Enqueue(comment.LastModifiedDate);
                    qComment.Enqueue(comment.DisplayOrder == 1);
                }
            }
            // No element at all when no comment had text.
            if (qComment.Count == 0)
            {
                return;
            }
            // A separate copy so the addendum pass gets every entry whatever the first pass takes
            // out of its own queue.
            Queue qAddendumComment = new Queue(qComment);
            // Encoding is on only while this section is written and is switched off again
            // afterwards.
            useEncoding = true;
            ProcessCommentQueue(commentName, qComment);
            // Addenda are listed only for a completed visit and only when the section has an
            // addendum element.
            if (commentVisit.IsCompleted && addendumName != null)
            {
                ProcessCommentAddendumQueue(addendumName, qAddendumComment);
            }
            useEncoding = false;
        }

        /// <summary>
        /// The visit's confidential note: the last one written by the current user, whom the
        /// interpreter passes as &lt;Field Name="VisitConfidentialNote"&gt;user uid&lt;/Field&gt;.
        /// Nothing without a user.
        /// </summary>
        private void GetVisitConfidentialInfo()
        {
            // The cached answer decides; the user is looked up only when the note was requested.
            if (!NeedsConfidentialNote(null))
            {
                return;
            }
            // Example: <Field Name="VisitConfidentialNote">followed by a 36-character uid and
            // </Field> captures the uid; spaces around it are allowed, any other form does not
            // match.
            Match user = Regex.Match(fieldParameters ?? string.Empty, "<Field Name=\"" + FieldNames.VisitConfidentialNote + "\"\\s*>\\s*([0-9A-Fa-f-]{36})\\s*</Field>");
            Guid userUid;
            // TryParse also rejects 36 characters that match the pattern but are not a valid uid.
            if (user.Success && Guid.TryParse(user.Groups[1].Value, out userUid) && userUid != Guid.Empty)
            {
                // The lambda returns null for other users' comments, so FormatVisitComments skips
                // them and applies its repeat rule only among this user's notes.
                FormatVisitComments(visit, c => c.LastModifiedByUid == userUid ? StringConverts.ConvertHtmlToText(c.ConfidentialNoteHTML) : null,
                    FieldNames.VisitConfidentialNote.ToString(), null);
            }
        }

        #endregion comment sections

        #region providers, signatures and appointments

        /// <summary>
        /// ReferToProviders: one ReferTo element (ReferToGuid attribute) per provider the patient is
        /// referred to, holding that provider's elements under the ReferTo prefix.
        /// </summary>
        private void FormatReferToProviders(ProviderContentSource prsSource)
        {
            // Nothing is written, not even the outer element, when no referral was loaded or
            // found.
            if (referrals == null || referrals.Count == 0)
            {
                return;
            }
            // Only the outer element carries the Prefix; each provider's elements are written
            // under the bare "ReferTo" prefix.
            writer.WriteStartElement(Prefix + FieldNames.ReferToProviders.ToString());
            foreach (Guid providerUid in referrals)
            {
                writer.WriteStartElement("ReferTo");
                writer.WriteAttributeString("ReferToGuid", providerUid.ToString());
                // One provider source serves every referral and receives the plain
                // fieldParameters, not the WithinVisit form.
                prsSource.Load(writer, "ReferTo", objectContext, requestedFields, providerUid, null, fieldParameters);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>The relationships that refer the patient to a provider.</summary>
        private List<PatientProviderRelationship> GetReferredToRelations(List<PatientProviderRelationship> visitRelations)
        {
            // A relationship with an empty provider uid is dropped even when it is marked
            // referred-to.
            return visitRelations.Where(r => r.IsReferredTo && r.ProviderUid != Guid.Empty).ToList();
        }

        /// <summary>The providers referred to, "Name (reason)", as text and list under name.</summary>
        private void FormatReferrals(List<PatientProviderRelationship> referredTo, string name)
        {
            ArrayList items = new ArrayList();
            foreach (PatientProviderRelationship relation in referredTo)
            {
                // A relationship whose provider or person is missing, or whose formal name is
                // empty, adds no item.
                Person person = relation.Provider == null ? null : relation.Provider.Person;
                if (person != null && IsNotEmptyString(person.FullNameFormal))
                {
                    // Example: formal name "Smith, John" with reason "consult" gives "Smith, John
                    // (consult)"; without a reason just the name.
                    items.Add(person.FullNameFormal + (IsNotEmptyString(relation.Reason) ? " (" + relation.Reason.Trim() + ")" : ""));
                }
            }
            // The name is used as given, so the caller supplies the prefixed element name.
            FormatTextAndList(name, items, false);
        }

        /// <summary>Each co-signature: who co-signed and when, and the signature used (as the visit's own signature is written).</summary>
        private void FormatCosignFields(List<string> properties)
        {
            // cosigners is null unless NeedsSignatures was true at load, so this must only be
            // called then.
            foreach (VisitCosigner cosigner in cosigners)
            {
                Person person = cosigner.Provider == null ? null : cosigner.Provider.Person;
                if (person == null)
                {
                    continue;
                }
                // The date uses the invariant culture with the base's numeric date-and-time
                // format.
                FormatElement(FieldNames.VisitCosignApprovalStatus.ToString(), "Electronically co-signed by: " + person.FullNameFormal
                    + " on " + cosigner.CosignedDate.Value.ToString(dateFormatNumbersTime, CultureInfo.InvariantCulture));
                ProviderSignature signature = cosigner.ProviderSignature;
                if (signature == null || signature.Signature == null)
                {
                    continue;
                }
                // The caller's list is reused for each co-signer: it is cleared so attributes
                // never carry over from the previous signature.
                properties.Clear();
                // Name and value alternate; Length is the byte count of the raw signature, not of
                // the Base64 text written.
                properties.AddRange(new[] { "ProviderName", person.FullName, "Uid", signature.ProviderSignatureUid.ToString(), "Encoded", "true",
                    "Format", signature.IsImage ? "bitmap" : "ink", "version", "1.0", "Length", signature.Signature.Length.ToString(CultureInfo.InvariantCulture) });
                FormatElement(FieldNames.VisitCosignerSignature.ToString(), Convert.ToBase64String(signature.Signature), properties);
            }
        }

        /// <summary>The patient's next appointment (after now, other than the visit's own): date, provider and site.</summary>
        private void GetAppointmentInfo()
        {
            if (!NeedsNextAppointment(null))
            {
                return;
            }
            // Strictly after the current local time and not the visit's own appointment; the
            // earliest such appointment is taken.
            Appointment next = new AppointmentFactory(objectContext).Find("PatientUid = {0}", visit.PatientUid)
                .Where(a => a.StartDateTime > DateTime.Now && a.AppointmentUid != visit.AppointmentUid)
                .OrderBy(a => a.StartDateTime)
                .FirstOrDefault();
            if (next == null)
            {
                return;
            }
            FormatDateNode(FieldNames.NextAppointmentDate.ToString(), next.StartDateTime);
            if (next.Provider != null && next.Provider.Person != null)
            {
                FormatElement(FieldNames.NextAppointmentProvider.ToString(), next.Provider.Person.FullNameFormal);
            }
            if (next.ServiceSite != null)
            {
                // The site's formal name when it has one, otherwise its plain name.
                FormatElement(FieldNames.NextAppointmentSite.ToString(),
                    IsNotEmptyString(next.ServiceSite.FormalName) ? next.ServiceSite.FormalName : next.ServiceSite.Name);
            }
        }

        /// <summary>
        /// The patient's future appointments, written by the VisitFormatter once per DynamicId the
        /// field carries in the field list (Days_7, Amount_5…); without one, as Amount of MaxAppointmentRows.
        /// </summary>
        private void FormatNextAppointmentsList(string fieldName)
        {
            if (!NeedsNextAppointmentAll(null))
            {
                return;
            }
            // Every appointment of the patient, past ones included, earliest first; which to show
            // is left to VisitFormatter.
            List<Appointment> appointments = new AppointmentFactory(objectContext).Find("PatientUid = {0}", visit.PatientUid)
                .GetSortedList("StartDateTime", SortDirection.Ascending)
                .ToList();
            VisitFormatter formatter = new VisitFormatter(new FormatterInfoDto { prefix = Prefix, writer = writer });
            // The DynamicId attribute must follow the Name in the same tag; example:
            // Name="<Prefix>NextAppointmentsListAll" … DynamicId="Days_7" yields the pair Days and
            // 7.
            MatchCollection dynamicIds = Regex.Matches(requestedFields ?? string.Empty,
                "Name=\"" + Regex.Escape(Prefix + fieldName) + "\"[^>]*" + ContentSourceFormatterBase.DynamicId + "=\"(Amount|Days)_(\\d+)\"");
            // With no DynamicId one list is written, limited by count to MaxAppointmentRows.
            if (dynamicIds.Count == 0)
            {
                formatter.FormatNextAppointmentsListAll(fieldName, VisitFormatter.NextAppointmentSelectionType.Amount, VisitFormatter.MaxAppointmentRows, appointments);
                return;
            }
            // Each DynamicId writes its own list, so a field requested twice with different ids
            // gets both.
            foreach (Match dynamicId in dynamicIds)
            {
                // The pattern only captures "Amount" or "Days", so Enum.Parse sees one of those
                // two names; a number beyond the int range makes int.Parse throw.
                formatter.FormatNextAppointmentsListAll(fieldName,
                    (VisitFormatter.NextAppointmentSelectionType)Enum.Parse(typeof(VisitFormatter.NextAppointmentSelectionType), dynamicId.Groups[1].Value),
                    int.Parse(dynamicId.Groups[2].Value, CultureInfo.InvariantCulture), appointments);
            }
        }

        /// <summary>The primary and secondary insurance of the visit's account: "Plan (Policy: number)".</summary>
        private void FormatInsuranceInfo()
        {
            // Needs an account on the visit; otherwise nothing is written.
            if (!NeedsVisitAccountFields(null) || visit.AccountUid == Guid.Empty)
            {
                return;
            }
            // Plans are ordered by priority and those without a plan name dropped before choosing,
            // so if the first-priority plan has no name the next one becomes the primary.
            List<PersonInsurancePlan> plans = new AccountInsuranceFactory(objectContext).Find("AccountUid = {0}", visit.AccountUid)
                .OrderBy(i => i.Priority)
                .Select(i => i.PersonInsurancePlan)
                .Where(p => p != null && IsNotEmptyString(p.PlanName))
                .ToList();
            if (plans.Count > 0)
            {
                FormatElement(FieldNames.VisitAccountPrimaryInsurance.ToString(), InsuranceText(plans[0]));
            }
            if (plans.Count > 1)
            {
                FormatElement(FieldNames.VisitAccountSecondaryInsurance.ToString(), InsuranceText(plans[1]));
            }
        }

        private string InsuranceText(PersonInsurancePlan plan)
        {
            // Example: plan "Gold" with policy "12345" gives "Gold (Policy: 12345)"; no policy
            // gives "Gold".
            return plan.PlanName.Trim() + (IsNotEmptyString(plan.PolicyNumber) ? " (Policy: " + plan.PolicyNumber.Trim() + ")" : "");
        }

        #endregion providers, signatures and appointments

        #region diagnoses, services and plan

        /// <summary>
        /// The diagnoses (deleted ones struck through), with their codes, what each is treated with
        /// (medications and services of the visit) and the diagnosis comment.
        /// </summary>
        private void GetDXInfo()
        {
            if (!NeedsDX(null))
            {
                return;
            }
            // Three parallel outputs: names, names with ICD-10 code, and the per-diagnosis
            // treatment lines.
            ArrayList dx = new ArrayList();
            ArrayList dxWithCodes = new ArrayList();
            ArrayList associations = new ArrayList();
            // Diagnoses with an empty name are skipped in every list.
            foreach (VisitDiagnosis diagnosis in visit.VisitDiagnosisVisit.Where(d => IsNotEmptyString(d.Name)))
            {
                string name = diagnosis.Name.Trim();
                dx.Add(FormatWithDelete(name, diagnosis.IsDelete));
                // Example: "Hypertension" with Code10 "I10" gives "Hypertension (I10)".
                dxWithCodes.Add(FormatWithDelete(IsNotEmptyString(diagnosis.Code10) ? name + " (" + diagnosis.Code10.Trim() + ")" : name, diagnosis.IsDelete));
                // Deleted diagnoses appear struck through in the name lists but never get
                // treatment lines.
                if (diagnosis.IsDelete)
                {
                    continue;
                }
                ArrayList treatments = new ArrayList();
                // Only undeleted visit medications tied to this diagnosis and having a SIG, named
                // by drug and strength.
                treatments.AddRange(visit.RelVisitMedicationVisit
                    .Where(m => m.VisitDiagnosisUid == diagnosis.VisitDiagnosisUid && !m.IsDelete && m.MedicationSIG != null)
                    .Select(m => MedicationName(m.MedicationSIG))
                    .ToList());
                // vpDxes already excludes deleted services; services without a description are
                // dropped.
                treatments.AddRange(vpDxes
                    .Where(p => p.VisitDiagnosisUid == diagnosis.VisitDiagnosisUid)
                    .Select(p => ServiceText(p, false))
                    .Where(IsNotEmptyString)
                    .ToList());
                if (treatments.Count > 0)
                {
                    // Example: "Hypertension: Lisinopril 10 mg; Office visit", medications before
                    // services.
                    associations.Add(name + ": " + SemicolonSeparatedList(treatments));
                }
            }
            FormatTextAndList(Prefix + FieldNames.DX.ToString(), dx, false);
            FormatTextAndList(Prefix + FieldNames.DXWithCodes.ToString(), dxWithCodes, false);
            FormatTextAndList(Prefix + FieldNames.DXAssociationParagraph.ToString(), associations, false);
            FormatVisitComments(visit, c => c.DXComment, FieldNames.DXComment.ToString(), FieldNames.DxAddendumNotes.ToString());
        }

        private void GetServicesOrderedInfo()
        {
            if (NeedsSO(null))
            {
                // IsOrdered splits the same service list into ordered and performed.
                FormatServices(vpDxes.Where(p => p.IsOrdered), FieldNames.ServicesOrdered, FieldNames.ServicesOrderedWithCodes);
                FormatVisitComments(visit, c => c.SOComment, FieldNames.ServicesOrderedComment.ToString(), FieldNames.SOAddendumNotes.ToString());
            }
        }

        private void GetServicesPerformedInfo()
        {
            if (NeedsSP(null))
            {
                FormatServices(vpDxes.Where(p => !p.IsOrdered), FieldNames.ServicesPerformed, FieldNames.ServicesPerformedWithCodes);
                FormatVisitComments(visit, c => c.SPComment, FieldNames.ServicesPerformedComment.ToString(), FieldNames.SPAddendumNotes.ToString());
            }
        }

        private void FormatServices(IEnumerable<VisitProcedure> services, FieldNames name, FieldNames withCodesName)
        {
            ArrayList plain = new ArrayList();
            ArrayList withCodes = new ArrayList();
            foreach (VisitProcedure service in services)
            {
                // A service without a description is skipped in both lists, keeping the plain and
                // coded lists item for item alike.
                if (IsNotEmptyString(ServiceText(service, false)))
                {
                    plain.Add(ServiceText(service, false));
                    withCodes.Add(ServiceText(service, true));
                }
            }
            FormatTextAndList(Prefix + name.ToString(), plain, false);
            FormatTextAndList(Prefix + withCodesName.ToString(), withCodes, false);
        }

        /// <summary>
        /// The diagnosis each service of the visit is for, "Service: Diagnosis", for the services
        /// ordered (SODxAssociations) and performed (SPDxAssociations); with the codes when asked.
        /// </summary>
        private void FormatInternalServicesField(Visit servicesVisit, List<VisitProcedure> services, bool withCodes)
        {
            ArrayList ordered = new ArrayList();
            ArrayList performed = new ArrayList();
            // The list may hold other visits' services; only those of servicesVisit with a
            // diagnosis are used.
            foreach (VisitProcedure service in services.Where(p => p.VisitUid == servicesVisit.VisitUid && p.VisitDiagnosis != null))
            {
                string diagnosis = service.VisitDiagnosis.Name;
                // The code is added to the diagnosis only in the coded form, matching the code
                // added to the service text.
                if (withCodes && IsNotEmptyString(service.VisitDiagnosis.Code10))
                {
                    diagnosis += " (" + service.VisitDiagnosis.Code10.Trim() + ")";
                }
                if (IsNotEmptyString(ServiceText(service, withCodes)) && IsNotEmptyString(diagnosis))
                {
                    (service.IsOrdered ? ordered : performed).Add(ServiceText(service, withCodes) + ": " + diagnosis.Trim());
                }
            }
            // Both lists are built regardless; each is written only when its own section was
            // requested.
            if (NeedsSO(null))
            {
                FormatTextAndList(Prefix + FieldNames.SODxAssociations.ToString(), ordered, false);
            }
            if (NeedsSP(null))
            {
                FormatTextAndList(Prefix + FieldNames.SPDxAssociations.ToString(), performed, false);
            }
        }

        /// <summary>The services of the visit that need an Advance Beneficiary Notice, with their codes.</summary>
        private void GetABNProcedures()
        {
            // Writes whenever called; nothing appears when no service requires the notice or none
            // has a description.
            FormatTextAndList(Prefix + FieldNames.ABNProcedures.ToString(),
                new ArrayList(vpDxes.Where(p => p.ABNRequired).Select(p => ServiceText(p, true)).Where(IsNotEmptyString).ToList()), false);
        }

        /// <summary>The services ordered and performed in the patient's earlier visits, "MM/dd/yyyy: service", newest first.</summary>
        private void GetServicesHistoryInfo()
        {
            if (!NeedsServicesHistory(null))
            {
                return;
            }
            ArrayList ordered = new ArrayList();
            ArrayList performed = new ArrayList();
            // One service query per earlier visit, newest visit first; VisitDate.Value is present
            // because EarlierVisits keeps only dated visits.
            foreach (Visit earlier in EarlierVisits())
            {
                foreach (VisitProcedure service in new VisitProcedureFactory(objectContext).Find("VisitUid = {0}", earlier.VisitUid).Where(p => !p.IsDelete))
                {
                    if (IsNotEmptyString(ServiceText(service, false)))
                    {
                        (service.IsOrdered ? ordered : performed).Add(earlier.VisitDate.Value.ToString(dateFormatNumbers, CultureInfo.InvariantCulture) + ": " + ServiceText(service, false));
                    }
                }
            }
            FormatTextAndList(Prefix + FieldNames.ServicesOrderedHistory.ToString(), ordered, false);
            FormatTextAndList(Prefix + FieldNames.ServicesPerformedHistory.ToString(), performed, false);
        }

        /// <summary>The services of the visit that a reimbursement rule applies to: a paragraph, and "code: reason" each.</summary>
        private void GetReimbursementRuleProcedures()
        {
            if (!NeedsReimbursementRules(null))
            {
                return;
            }
            // A service needs both a rule reason and a description to be listed.
            List<VisitProcedure> ruled = vpDxes.Where(p => IsNotEmptyString(p.ReimbursementRuleReason) && IsNotEmptyString(ServiceText(p, false))).ToList();
            if (ruled.Count == 0)
            {
                return;
            }
            // The paragraph joins the plain descriptions; the list below pairs each coded
            // description with its reason.
            FormatElement(FieldNames.ReimbursementRuleServicesParagraph.ToString(),
                "Reimbursement rules apply to " + CommaSeparatedList(ruled.Select(p => ServiceText(p, false)).ToList(), " and ") + ".");
            FormatTextAndList(Prefix + FieldNames.ReimbursementRuleServicesCodesAndReasons.ToString(),
                new ArrayList(ruled.Select(p => ServiceText(p, true) + ": " + p.ReimbursementRuleReason.Trim()).ToList()), false);
        }

        /// <summary>"History reviewed: A and B." for the history groups recorded in the visit.</summary>
        private void GetReviewOfHistoryInfo()
        {
            // Distinct trimmed group names, in first-seen order; nothing is written when none were
            // recorded.
            List<string> groups = new PatientHistoryFactory(objectContext).Find("VisitUid = {0}", visit.VisitUid)
                .Where(h => IsNotEmptyString(h.HistoryGroupName))
                .Select(h => h.HistoryGroupName.Trim())
                .Distinct()
                .ToList();
            if (groups.Count > 0)
            {
                FormatElement(FieldNames.ReviewOfHistoryParagraph.ToString(), "History reviewed: " + CommaSeparatedList(groups, " and ") + ".");
            }
        }

        /// <summary>The date the note is printed.</summary>
        private void GetDateInfo()
        {
            if (NeedsField(requestedFields, FieldNames.PrintDate.ToString()))
            {
                // The time of formatting, not the visit's date.
                FormatDateNode(FieldNames.PrintDate.ToString(), DateTime.Now);
            }
        }

        /// <summary>The patient's open tasks (messages not completed nor struck out), "task (due MM/dd/yyyy)".</summary>
        private void GetVisitActionItem()
        {
            if (!NeedsField(requestedFields, FieldNames.VisitActionItems.ToString()))
            {
                return;
            }
            ArrayList items = new ArrayList();
            // Tasks are messages of the patient with no completer and not struck out; ordered by
            // due date, those with DateTime.MinValue come first and get no due text.
            foreach (Message task in new MessageFactory(objectContext).Find("PersonUid = {0}", visit.PatientUid)
                .Where(m => !m.StrikeOut && m.CompletedByUid == Guid.Empty && IsNotEmptyString(m.Header))
                .OrderBy(m => m.DateToBeCompleted))
            {
                items.Add(task.Header.Trim() + (task.DateToBeCompleted > DateTime.MinValue
                    ? " (due " + task.DateToBeCompleted.ToString(dateFormatNumbers, CultureInfo.InvariantCulture) + ")" : ""));
            }
            FormatTextAndList(Prefix + FieldNames.VisitActionItems.ToString(), items, false);
        }

        /// <summary>
        /// The results and attachments the patient got after the last earlier visit, up to this
        /// visit's date: "MM/dd/yyyy Result: name" / "MM/dd/yyyy Attachment: type - name", by date.
        /// </summary>
        private void GetActivitySinceLastVisit()
        {
            // An undated visit has no window, so nothing is written.
            if (!NeedsField(requestedFields, FieldNames.ActivitySinceLastVisit.ToString()) || !visit.VisitDate.HasValue)
            {
                return;
            }
            Visit last = EarlierVisits().FirstOrDefault();
            // Example: last earlier visit on day 1, this visit on day 10: the window runs from the
            // start of day 2 up to the end of day 10, so results later on day 1 are left out; with
            // no earlier visit it starts at DateTime.MinValue.
            DateTime since = last == null ? DateTime.MinValue : last.VisitDate.Value.Date.AddDays(1);
            DateTime until = visit.VisitDate.Value.Date.AddDays(1);
            List<KeyValuePair<DateTime, string>> activity = new List<KeyValuePair<DateTime, string>>();
            // All the patient's undeleted orders with a result in the window, vitals orders
            // included; a missing name falls back to lowercase "order".
            foreach (ObservationOrder order in new ObservationOrderFactory(objectContext).Find("PatientUid = {0}", visit.PatientUid))
            {
                if (!order.IsDelete && order.ResultDateTime.HasValue && order.ResultDateTime.Value >= since && order.ResultDateTime.Value < until)
                {
                    activity.Add(new KeyValuePair<DateTime, string>(order.ResultDateTime.Value,
                        "Result: " + (order.Observation != null && IsNotEmptyString(order.Observation.Name) ? order.Observation.Name.Trim() : "order")));
                }
            }
            // Attachments are dated by their link's last modification, not by any attachment date.
            foreach (RelAttachmentGroup link in new RelAttachmentGroupFactory(objectContext).Find("PersonUid = {0}", visit.PatientUid))
            {
                if (link.AttachmentGroup != null && link.LastModifiedDate >= since && link.LastModifiedDate < until)
                {
                    activity.Add(new KeyValuePair<DateTime, string>(link.LastModifiedDate, "Attachment: " + AttachmentText(link.AttachmentGroup)));
                }
            }
            // OrderBy is stable, so entries with the same time keep results before attachments.
            FormatTextAndList(Prefix + FieldNames.ActivitySinceLastVisit.ToString(),
                new ArrayList(activity.OrderBy(a => a.Key).Select(a => a.Key.ToString(dateFormatNumbers, CultureInfo.InvariantCulture) + " " + a.Value).ToList()), false);
        }

        /// <summary>The plan comment, each diagnosis's plan ("Diagnosis: plan") and the patient instructions with their addenda.</summary>
        private void GetPlanInfo()
        {
            if (!NeedsPlan(null))
            {
                return;
            }
            // The plan comment has no addendum list.
            FormatVisitComments(visit, c => StringConverts.ConvertHtmlToText(c.PlanCommentHTML), FieldNames.PlanComment.ToString(), null);
            ArrayList plans = new ArrayList();
            foreach (VisitDiagnosis diagnosis in visit.VisitDiagnosisVisit.Where(d => !d.IsDelete && IsNotEmptyString(d.Name)))
            {
                // CRLF pairs become spaces so a multi-line plan stays one item; an empty plan is
                // skipped.
                string plan = StringConverts.ConvertHtmlToText(diagnosis.DxPlanHTML).Replace("\r\n", " ").Trim();
                if (plan.Length > 0)
                {
                    plans.Add(diagnosis.Name.Trim() + ": " + plan);
                }
            }
            FormatTextAndList(Prefix + FieldNames.PlanParagraph.ToString(), plans, false);
            // Patient instructions do keep addenda, unlike the plan comment.
            FormatVisitComments(visit, c => c.PatientInstruction, FieldNames.PatientInstruction.ToString(), FieldNames.PatientInstructionAddendumNotes.ToString());
        }

        #endregion diagnoses, services and plan

        #region vitals, attachments, orders and results

        /// <summary>
        /// Each vital sign taken in the visit under its name made an element name ("Heart Rate"
        /// gives HeartRate), the latest value of each; then the vitals comment.
        /// </summary>
        private void GetVitalsInfoNewWay()
        {
            if (!NeedsVitals(null))
            {
                return;
            }
            // Ensures one element per vital item; since visitVitals is newest first, the latest
            // value is the one written.
            List<Guid> written = new List<Guid>();
            foreach (ObservationValue value in visitVitals)
            {
                string name;
                // A value whose item has no name entry is never written.
                if (!written.Contains(value.ObservationItemUid) && standaloneVitals.TryGetValue(value.ObservationItemUid, out name))
                {
                    written.Add(value.ObservationItemUid);
                    FormatElement(MakeValidXMLNameRemoveSpaces(name), ObservationFormatter.FormatValue(value, true, true, true));
                }
            }
            FormatVisitComments(visit, c => StringConverts.ConvertHtmlToText(c.VitalCommentHTML), FieldNames.VitalsComment.ToString(), FieldNames.VitalsAddendumNotes.ToString());
        }

        /// <summary>The attachments linked to the visit, "type - name".</summary>
        private void GetVisitAttachmentInfo()
        {
            if (!NeedsAttachments(null))
            {
                return;
            }
            // The same items feed both elements: text-and-list under VisitAttachments and a plain
            // list under AttachmentsToVisitList.
            ArrayList items = new ArrayList(new RelAttachmentGroupFactory(objectContext).Find("VisitUid = {0}", visit.VisitUid)
                .Where(l => l.AttachmentGroup != null)
                .Select(l => AttachmentText(l.AttachmentGroup))
                .ToList());
            FormatTextAndList(Prefix + FieldNames.VisitAttachments.ToString(), items, false);
            FormatTextAndList(Prefix + FieldNames.AttachmentsToVisitList.ToString(), items, true);
        }

        /// <summary>Each order of the visit and its state: "name ordered MM/dd/yyyy: resulted MM/dd/yyyy" or ": pending".</summary>
        private void GetResultTrackingInfo(List<ObservationOrder> orders)
        {
            // The caller picks the orders, so the lines follow that list's order.
            if (!NeedsResults(null))
            {
                return;
            }
            ArrayList items = new ArrayList();
            foreach (ObservationOrder order in orders)
            {
                // Example: "CBC ordered MM/dd/yyyy: pending"; an order without an order date omits
                // the "ordered" part.
                items.Add(OrderName(order)
                    + (order.OrderDateTime.HasValue ? " ordered " + order.OrderDateTime.Value.ToString(dateFormatNumbers, CultureInfo.InvariantCulture) : "")
                    + (order.ResultDateTime.HasValue ? ": resulted " + order.ResultDateTime.Value.ToString(dateFormatNumbers, CultureInfo.InvariantCulture) : ": pending"));
            }
            FormatTextAndList(Prefix + FieldNames.ResultTracking.ToString(), items, false);
        }

        /// <summary>The results of the visit: "name (laboratory) resulted MM/dd/yyyy, approved by provider".</summary>
        private void GetAssociatedOrderInfo(List<ObservationOrder> orders)
        {
            // Reads ResultDateTime.Value unchecked, so only orders with a result may be passed, as
            // in associatedOrderList.
            ArrayList items = new ArrayList();
            foreach (ObservationOrder order in orders)
            {
                items.Add(OrderName(order)
                    + (order.Laboratory != null && IsNotEmptyString(order.Laboratory.Name) ? " (" + order.Laboratory.Name.Trim() + ")" : "")
                    + " resulted " + order.ResultDateTime.Value.ToString(dateFormatNumbers, CultureInfo.InvariantCulture)
                    + (order.ApproveProvider != null && order.ApproveProvider.Person != null ? ", approved by " + order.ApproveProvider.Person.FullNameFormal : ""));
            }
            FormatTextAndList(Prefix + FieldNames.ResultsAssociatedThisVisit.ToString(), items, false);
        }

        /// <summary>The values of the visit's results, "name: value units flag", in display order.</summary>
        private void GetObservationOrderInfo(List<ObservationOrder> orders)
        {
            ArrayList items = new ArrayList();
            foreach (ObservationOrder order in orders)
            {
                foreach (ObservationValue value in order.ObservationValueObservationOrder.GetSortedList("DisplayOrder", SortDirection.Ascending))
                {
                    // Formatted before the checks; vital values, nameless values and empty results
                    // add no line.
                    string text = ObservationFormatter.FormatValue(value, true, true, true);
                    if (!value.IsVitals && IsNotEmptyString(value.Name) && text.Length > 0)
                    {
                        items.Add(value.Name.Trim() + ": " + text);
                    }
                }
            }
            FormatTextAndList(Prefix + FieldNames.ObservationValues.ToString(), items, false);
        }

        #endregion vitals, attachments, orders and results

        #region medications

        /// <summary>
        /// One medication as text. The long form is the SIG's full text (its name when it has none)
        /// ending in ".  ", the short form the drug name and strength. needAssociation adds the
        /// diagnosis the visit medication is for (" for X"); the long form adds the notes; a stopped
        /// status adds " (stopped)"; withAddendum adds the addendum notes of the visit medication
        /// (" (Addendum: …)"); isDeleted strikes the text through.
        /// </summary>
        private string FormatMedication(MedicationSIG medSIG, RelVisitMedication relVisitMedication, bool isDeleted, bool needAssociation, string notes,
            bool shortForm, MedicationStatus medStatus, bool withAddendum)
        {
            // No SIG gives an empty string, with no trailing separator.
            if (medSIG == null)
            {
                return string.Empty;
            }
            // Long form uses the full SIG text, falling back to the short name when that text is
            // empty.
            StringBuilder text = new StringBuilder(shortForm || !IsNotEmptyString(medSIG.FullTextSIG) ? MedicationName(medSIG) : medSIG.FullTextSIG.Trim());
            if (needAssociation && relVisitMedication != null && relVisitMedication.VisitDiagnosis != null && IsNotEmptyString(relVisitMedication.VisitDiagnosis.Name))
            {
                text.Append(" for " + relVisitMedication.VisitDiagnosis.Name.Trim());
            }
            if (!shortForm && IsNotEmptyString(notes))
            {
                // Notes are only added to the long form, after the diagnosis.
                text.Append(FormatNotesString(notes, "  ", false, Guid.Empty, DateTime.MinValue));
            }
            // Both stopped states get the same marker.
            if (medStatus == MedicationStatus.Stopped || medStatus == MedicationStatus.Stopped_NewerOnList)
            {
                text.Append(" (stopped)");
            }
            if (withAddendum && relVisitMedication != null && IsNotEmptyString(relVisitMedication.AddendumNotes))
            {
                text.Append(" (Addendum: " + relVisitMedication.AddendumNotes.Trim() + ")");
            }
            // The strike-through wraps everything appended so far; the long form's ".  " is added
            // outside it. Example: long "Take one daily" stopped gives "Take one daily (stopped).
            // ".
            return FormatWithDelete(text.ToString(), isDeleted) + (shortForm ? string.Empty : ".  ");
        }

        /// <summary>The drug name (the SIG's name when there is none) with its strength: "Amoxicillin 500 mg".</summary>
        private string MedicationName(MedicationSIG medSIG)
        {
            // DrugName first, then Name; a null Name becomes empty.
            string name = IsNotEmptyString(medSIG.DrugName) ? medSIG.DrugName.Trim() : (medSIG.Name ?? string.Empty).Trim();
            if (IsNotEmptyString(medSIG.Strength))
            {
                // Example: "Amoxicillin", strength "500", units "mg" gives "Amoxicillin 500 mg";
                // units without a strength are ignored.
                name += " " + medSIG.Strength.Trim() + (IsNotEmptyString(medSIG.StrengthUnits) ? " " + medSIG.StrengthUnits.Trim() : "");
            }
            return name;
        }

        #endregion medications

        #region helpers

        /// <summary>
        /// Writes name (already prefixed) with the items joined by "; " as FormattedText and one a
        /// line as FormattedList, or, asList, with the items as a List; nothing for no items.
        /// </summary>
        private void FormatTextAndList(string name, IList items, bool asList)
        {
            // No element at all, not even an empty one, for null or no items.
            if (items == null || items.Count == 0)
            {
                return;
            }
            // The name is written as given; callers add Prefix themselves, while the FormattedText
            // and FormattedList children carry no Prefix.
            writer.WriteStartElement(name);
            if (asList)
            {
                FormatElementList(items);
            }
            else
            {
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(items), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(items), false, false);
            }
            writer.WriteEndElement();
        }

        /// <summary>The service's description, with its code in front when asked ("99213 Office visit").</summary>
        private string ServiceText(VisitProcedure service, bool withCode)
        {
            // Empty when there is no procedure or no short description, even if a code exists;
            // callers test for empty to drop the service.
            ListProcedure procedure = service.Procedure;
            if (procedure == null || !IsNotEmptyString(procedure.ShortDescription))
            {
                return string.Empty;
            }
            return (withCode && IsNotEmptyString(procedure.Code) ? procedure.Code.Trim() + " " : "") + procedure.ShortDescription.Trim();
        }

        private string OrderName(ObservationOrder order)
        {
            // A missing or empty observation name gives "Order".
            return order.Observation != null && IsNotEmptyString(order.Observation.Name) ? order.Observation.Name.Trim() : "Order";
        }

        private string AttachmentText(AttachmentGroup group)
        {
            // Example: type "Lab" and name "CBC" give "Lab - CBC"; a null name gives "Lab - ".
            string type = group.AttachmentType == null ? null : group.AttachmentType.Name;
            return (IsNotEmptyString(type) ? type.Trim() + " - " : "") + (group.Name ?? string.Empty).Trim();
        }

        /// <summary>
        /// The patient's dated visits before this one, newest first; struck-out and private visits
        /// only when the RPN options show them.
        /// </summary>
        private List<Visit> EarlierVisits()
        {
            // An undated visit has no earlier visits.
            if (!visit.VisitDate.HasValue)
            {
                return new List<Visit>();
            }
            // Strictly earlier dates only, so another visit at the same moment is not counted; the
            // first item is the latest earlier visit, which GetActivitySinceLastVisit uses as the
            // window start.
            return new VisitFactory(objectContext).Find("PatientUid = {0}", visit.PatientUid)
                .Where(v => v.VisitUid != visit.VisitUid && v.VisitDate.HasValue && v.VisitDate.Value < visit.VisitDate.Value
                    && (v.VisitTypeUid != SystemGuid.VisitType_StrikeOut || rpnOptions.ShowStruckOutVisits)
                    && (v.VisitTypeUid != SystemGuid.VisitType_Private || rpnOptions.ShowPrivateVisits))
                .OrderByDescending(v => v.VisitDate.Value)
                .ToList();
        }

        #endregion helpers
    }
}
