using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Web;

using Neo.Core;
using Neo.Framework;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects;

namespace FrameworkBO.Util.DataFormatters
{
	public partial class VisitContentSource : ContentSourceBase
	{
        /// <summary>
        /// Writes every visit field in a fixed sequence to the shared writer, either directly
        /// through FormatElement and FormatDateNode or by handing the same writer, object context
        /// and requested field list to nested content sources, so the order of steps below is the
        /// order the elements come out.
        /// </summary>
        protected void FormatElements()
        {
            // Reused as a flat list of alternating attribute name and value entries that goes to
            // FormatElement with the provider signature and is then handed on to the cosign
            // formatting.
            List<string> properties = new List<string>();
            // The first sentence is always appended, so the status element is written for every
            // visit; the visit type only adds a second sentence, and an empty or unlisted type
            // adds nothing.
            StringBuilder visitStatus = new StringBuilder();

            if (this.visit.IsCompleted)
                visitStatus.Append("Complete.");
            else
                visitStatus.Append("Incomplete.");

            if (visit.VisitTypeUid != Guid.Empty)
            {
                // Sentences are joined with two spaces, so a completed private visit reads
                // "Complete.  Private Visit."
                if (visit.VisitTypeUid == SystemGuid.VisitType_Private)
                {
                    visitStatus.Append("  Private Visit.");
                }
                else if (this.visit.VisitTypeUid == SystemGuid.VisitType_Lab)
                {
                    visitStatus.Append("  This visit was automatically created to process an unexpected laboratory report.");
                }
                else if (visit.VisitTypeUid == SystemGuid.VisitType_Refill ||
                    visit.VisitTypeUid == SystemGuid.VisitType_RxChange)
                {
                    // Refill and prescription-change visit types share the same refill wording.
                    visitStatus.Append("  This visit was automatically created to process a refill request.");
                }
                else if (visit.VisitTypeUid == SystemGuid.VisitType_StrikeOut)
                {
                    visitStatus.Append("  This visit has been struck out of this patient's record.");
                }
            }

            if (visitStatus.Length > 0)
            {
                this.FormatElement(VisitContentSource.FieldNames.VisitStatus.ToString(), visitStatus.ToString());
            }

            // The saved date is the latest of the visit's own LastModifiedDate and its comments'
            // dates, but how many comments count depends on completion: a completed visit looks at
            // one comment chosen by display order, while an open visit scans all of them.
            if (this.visit.VisitCommentVisit.Count > 0)
            {
                DateTime lastSaveDate = this.visit.LastModifiedDate;

                if (this.visit.IsCompleted)
                {
                    IEntityObjectList<VisitComment> comments = visit.VisitCommentVisit.GetSortedList("DisplayOrder", SortDirection.Ascending);
                    // Indexing is safe because the enclosing branch requires at least one comment.
                    VisitComment temp = comments[0];

                    // The first comment counts as blank only when every listed HTML field is empty
                    // after conversion to text, removal of CRLF pairs and trimming; markup that
                    // holds only line breaks therefore counts as blank.
                    if ((string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.CCCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.HpiCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.RosCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.PECommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.DXCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.RXCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.SPCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.SOCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.PhysicianCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.PlanCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.EduFormCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.PatientInstructionHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.VitalCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.VisitCommentHTML).Replace("\r\n", "").Trim()) &&
                        string.IsNullOrEmpty(StringConverts.ConvertHtmlToText(temp.GeneralCommentHTML).Replace("\r\n", "").Trim())))
                    {
                        // The fallback goes one step only: the second comment is taken without the
                        // blank check, and with a single blank comment nothing is compared, so the
                        // visit's own date is kept.
                        temp = comments.Count > 1 ? comments[1] : null;
                    }

                    // Example: a visit last modified at 10:00 whose chosen comment was modified at
                    // 10:05 gets 10:05 as its saved date; a comment at 09:50 leaves 10:00.
                    if (temp != null && temp.LastModifiedDate > lastSaveDate)
                    {
                        lastSaveDate = temp.LastModifiedDate;
                    }
                }
                else
                {
                    // For a visit that is not completed, every comment takes part, so the result
                    // is the maximum of the visit date and all comment dates.
                    foreach (VisitComment comment in this.visit.VisitCommentVisit)
                    {
                        if (comment.LastModifiedDate > lastSaveDate)
                        {
                            lastSaveDate = comment.LastModifiedDate;
                        }
                    }
                }

                this.FormatDateNode(VisitContentSource.FieldNames.VisitSavedDate.ToString(),
                    lastSaveDate);
            }
            else
            {
                // Without comments the saved date is the visit's own last modification.
                this.FormatDateNode(VisitContentSource.FieldNames.VisitSavedDate.ToString(),
                    this.visit.LastModifiedDate);
            }
            // Nullable columns are checked through IsDBNullValue before their typed properties are
            // read, so a null visit, completion or note-type value writes no element rather than a
            // default.
            if (!visit.IsDBNullValue("VisitDate"))
                this.FormatDateNode(VisitContentSource.FieldNames.VisitDate.ToString(),
                    (DateTime)this.visit.VisitDate);

            if (!visit.IsDBNullValue("CompletedDate"))
                this.FormatDateNode(VisitContentSource.FieldNames.VisitCompletedDate.ToString(),
                    this.visit.CompletedDate);

            if (!visit.IsDBNullValue("ClinicalNoteTypeUid"))
            {
                this.FormatElement(VisitContentSource.FieldNames.ClinicalNoteType.ToString(),
                    this.visit.ClinicalNoteType.Name);
            }

            // The historian element is written when either the historian link or the
            // representative name is present; it combines as "Name - RepName", just "RepName" when
            // the linked historian has no name, and can end up empty when the link exists but both
            // names are blank.
            if (!visit.IsDBNullValue("HistorianUid") || !visit.IsDBNullValue("HistorianRepName"))
            {
                string historian = string.Empty;

                if (!this.visit.IsDBNullValue("HistorianUid") && !string.IsNullOrEmpty(this.visit.Historian.Name))
                {
                    historian = this.visit.Historian.Name;
                }

                if (!string.IsNullOrEmpty(this.visit.HistorianRepName))
                {
                    if (historian.Length > 0)
                    {
                        historian += " - ";
                    }

                    historian += this.visit.HistorianRepName;
                }

                this.FormatElement(VisitContentSource.FieldNames.Historian.ToString(),
                    historian);
            }

            // A missing complexity record or a null level writes "None"; a level value outside the
            // five listed cases writes an empty string, because the switch has no default.
            if (this.visit.VisitComplexityVisit != null &&
                this.visit.VisitComplexityVisit.LevelOfCareNull != null)
            {
                string veryTroubledPointsString = "";

                switch (this.visit.VisitComplexityVisit.LevelOfCare)
                {
                    case (int)LevelOfCareType.None:
                        veryTroubledPointsString = "None";
                        break;
                    case (int)LevelOfCareType.StraightForward:
                        veryTroubledPointsString = "Straight Forward";
                        break;
                    case (int)LevelOfCareType.LowComplexity:
                        veryTroubledPointsString = "Low Complexity";
                        break;
                    case (int)LevelOfCareType.ModerateComplexity:
                        veryTroubledPointsString = "Moderate Complexity";
                        break;
                    case (int)LevelOfCareType.HighComplexity:
                        veryTroubledPointsString = "High Complexity";
                        break;
                }

                this.FormatElement(VisitContentSource.FieldNames.MedicalDecisionMaking.ToString(),
                    veryTroubledPointsString);
            }
            else
            {
                this.FormatElement(VisitContentSource.FieldNames.MedicalDecisionMaking.ToString(),
                        "None");
            }

            this.FormatGeneralComment();

            // Patient and care-plan data are written only when the visit has a patient and fields
            // were requested; both sources receive the same adjusted field list.
            if (!visit.IsDBNullValue("PatientUid") &&
                !string.IsNullOrEmpty(requestedFields))
            {
                string patientFields;
                // When the visit carries its own referring provider and that provider is needed,
                // "ReferredBy" in the field list is renamed before it reaches the patient and
                // care-plan sources, while the unchanged list still goes to the provider load
                // further down.
                if (!visit.IsDBNullValue("ReferredByProviderUid") && NeedsReferringProvider())
                    patientFields = requestedFields.Replace("ReferredBy", "Refxxxxxxx");
                else
                    patientFields = requestedFields;

                // The patient source is built from the visit's account, loads by PatientUid with
                // no prefix, and gets the extended field parameters.
                using (PatientContentSource patientContentSource = new PatientContentSource(this.visit.AccountUid))
                {
                    patientContentSource.UseContextObjects = this.UseContextObjects;
                    patientContentSource.RPNOptions = this.rpnOptions;
                    patientContentSource.Load(this.writer, "", this.objectContext,
                        patientFields, this.visit.PatientUid, null, extendedFieldParameters);
                }

                // The care-plan source is keyed by the visit rather than the patient and writes
                // under the "Visit" prefix.
                using (PatientCarePlanContentSource planContentSource = new PatientCarePlanContentSource())
                {
                    planContentSource.UseContextObjects = this.UseContextObjects;
                    planContentSource.RPNOptions = this.rpnOptions;
					planContentSource.NestedCall = true;
                    planContentSource.Load(this.writer, "Visit", this.objectContext,
                        patientFields, this.visit.VisitUid, null, extendedFieldParameters);
                }
            }

            FormatVisitServiceSiteInformation();

            //Provider information
            if (!visit.IsDBNullValue("ProviderUid"))
            {
                // One provider source serves up to three loads, each with its own prefix ("",
                // "Rendering", "ReferredBy") and its own provider id; all three sit inside the
                // ProviderUid check, so none runs for a visit without a provider.
                using (ProviderContentSource prsSource = new ProviderContentSource())
                {
                    prsSource.UseContextObjects = UseContextObjects;
                    prsSource.RPNOptions = this.rpnOptions;
                    prsSource.NestedCall = true;

                    // PROVIDER
                    if (NeedsProvider())
                        prsSource.Load(this.writer, "", this.objectContext, this.requestedFields, this.visit.ProviderUid, null, fieldParameters);

                    // RENDERING PROVIDER
                    if (!visit.IsDBNullValue("RenderingProviderUid") && NeedsRenderingProvider())
                        prsSource.Load(this.writer, "Rendering", this.objectContext, this.requestedFields, this.visit.RenderingProviderUid, null, fieldParameters);

                    // REFERRING PROVIDER  
                    if (!visit.IsDBNullValue("ReferredByProviderUid") && NeedsReferringProvider())
                        prsSource.Load(this.writer, "ReferredBy", this.objectContext, this.requestedFields, visit.ReferredByProviderUid, null, fieldParameters);

                    // REFERRED TO PROVIDER 
                    // only exists in Visit differential format and in edifactRef format.
                    // These do not go thru LoadDifferential

                    // the point is to take the referral records from Neo and store them in the formatter object.  
                    // THEN retrieve that collection from the formatter when processing the element for xpath
                    if (referrals != null ||
                        relations != null)
                    {
                        // Refer-to providers are formatted only when referral or relation records
                        // are loaded on this object, and they reuse the same provider source.
                        if (NeedsReferToProviders())
                            FormatReferToProviders(prsSource);
                    }
                }
            }

            //Appointment Information
            if (!visit.IsDBNullValue("AppointmentUid") && NeedsAppointment())
            {
                // The appointment is loaded only when the visit has one and an appointment field
                // is needed; GetAppointmentInfo below runs either way.
                using (AppointmentContentSource appSource = new AppointmentContentSource())
                {
                    appSource.UseContextObjects = this.UseContextObjects;
                    appSource.RPNOptions = this.rpnOptions;
                    appSource.NestedCall = true;
                    appSource.Load(this.writer, "", this.objectContext,
                        this.requestedFields, this.visit.AppointmentUid, null, fieldParameters);
                }
            }

            this.GetAppointmentInfo();

            //Provider Signature and completed status and assigned level of care
            properties.Clear();
            // The signature, approval text and cosigner fields apply only to completed visits; an
            // open visit gets the single "not completed" approval status.
            if (this.visit.IsCompleted)
            {
                if (!this.visit.ProviderSignatureUid.Equals(Guid.Empty))
                {

                    ProviderSignature ps = this.visit.ProviderSignature;

                    properties.Clear();

                    // Attribute pairs travel with the signature element; Length is the byte count
                    // of the raw signature, not of its Base64 text, so a 300-byte signature
                    // reports "300" while the element holds 400 Base64 characters.
                    properties.Add("ProviderName");
                    properties.Add(this.visit.Provider.Person.FullName);
                    properties.Add("Uid");
                    properties.Add(ps.ProviderSignatureUid.ToString());
                    properties.Add("Encoded");
                    properties.Add("true");
                    properties.Add("Format");
                    // Image signatures are tagged "bitmap" and all others "ink".
                    if (ps.IsImage)
                        properties.Add("bitmap");
                    else
                        properties.Add("ink");
                    properties.Add("version");
                    properties.Add("1.0");

                    properties.Add("Length");
                    properties.Add(ps.Signature.Length.ToString());

                    FormatElement(VisitContentSource.FieldNames.VisitProviderSignature.ToString(),
                        Convert.ToBase64String(ps.Signature), properties);

                    // The signer name comes from the signature's own provider rather than from the
                    // visit provider used for ProviderName, formatted as "First Middle Last
                    // Suffix, Prefix" with blank middle names, suffixes and prefixes left out, for
                    // example "A B C Jr, Dr".
                    StringBuilder providerSigner = new StringBuilder();
                    Person p = this.visit.ProviderSignature.Provider.Person;

                    providerSigner.Append(p.FirstName);
                    if (p.MiddleName != null && p.MiddleName.Length > 0)
                    {
                        providerSigner.Append(" " + p.MiddleName);
                    }
                    providerSigner.Append(" " + p.LastName);
                    if (p.Suffix != null && p.Suffix.Length > 0)
                    {
                        providerSigner.Append(" " + p.Suffix);
                    }
                    if (p.Prefix != null && p.Prefix.Length > 0)
                    {
                        providerSigner.Append(", " + p.Prefix);
                    }

                    // A completion date, when present, is printed with the numeric date-time
                    // format; otherwise the status text states that no date exists.
                    if (visit.CompletedDateNull.HasValue)
                    {
                        FormatElement(VisitContentSource.FieldNames.VisitApprovalStatus.ToString(),
                            "Electronically signed by: " + providerSigner.ToString() +
                            " on " + visit.CompletedDate.ToString(dateFormatNumbersTime));
                    }
                    else
                    {
                        FormatElement(VisitContentSource.FieldNames.VisitApprovalStatus.ToString(),
                            "Electronically signed by: " + providerSigner.ToString() + " with no Completed Date");
                    }

                    // formatting for these new elements
                    if (cosigners != null && cosigners.Count > 0)
                    {
                        // At this point the list still holds the signature attribute pairs built
                        // above.
                        FormatCosignFields(properties);
                    }
                }
                else
                {
                    FormatElement(VisitContentSource.FieldNames.VisitApprovalStatus.ToString(),
                        "Visit is completed but has no signature.");

                    if (cosigners != null && cosigners.Count > 0)
                    {
                        // Here the list is empty, since it was cleared before the completion check
                        // and nothing was added on this branch.
                        FormatCosignFields(properties);
                    }
                }
            }
            else
            {
                FormatElement(VisitContentSource.FieldNames.VisitApprovalStatus.ToString(), "Visit is not completed.");
            }

            // Formatting for all fields which use a special loader
            this.GetCCInfo();
            // The special loaders run unconditionally in this order, and each one decides for
            // itself which of its fields to write.
            this.GetROSInfo();
            this.GetPEInfo(visit);
            this.GetDXInfo();
            this.GetRxInfo();
            this.GetServicesOrderedInfo();
            this.GetServicesPerformedInfo();
            // The internal services field is built from the visit's diagnosis data held on this
            // object.
            FormatInternalServicesField(visit, vpDxes, true);

            // ABN procedures and the review-of-history paragraph are loaded only when their fields
            // are needed.
            if (NeedsABNProcedures())
                this.GetABNProcedures();

            this.GetServicesHistoryInfo();
            this.GetReimbursementRuleProcedures();

            if (NeedsField(requestedFields, VisitContentSource.FieldNames.ReviewOfHistoryParagraph.ToString()))
                this.GetReviewOfHistoryInfo();

            this.GetDateInfo();
            this.GetVisitActionItem();

            this.GetActivitySinceLastVisit();

            // Load the history information, which is needed only once
            using (HistoryContentSource historySource = new HistoryContentSource(this.visit.CompletedDateNull))
            {
                // Each history load uses its own source bounded by the visit's completion date;
                // this first one writes under the "Patient" prefix without extended parameters.
                historySource.UseContextObjects = this.UseContextObjects;
                historySource.RPNOptions = this.rpnOptions;
                historySource.NestedCall = true;
				if (restrictedPatient != null)
					historySource.RestrictedPatient = restrictedPatient;
                // medications
                historySource.Load(this.writer, "Patient", this.objectContext,
                    this.requestedFields, this.visit.PatientUid, null, null);
            }
            // The second history load keys on the same patient but writes under the "Visit" prefix
            // and passes the extended field parameters.
            using (HistoryContentSource historySource = new HistoryContentSource(this.visit.CompletedDateNull))
            {
                historySource.UseContextObjects = this.UseContextObjects;
                historySource.RPNOptions = this.rpnOptions;
				historySource.NestedCall = true;
				if (restrictedPatient != null)
					historySource.RestrictedPatient = restrictedPatient;
				// problem list medications
                historySource.Load(this.writer, "Visit", this.objectContext,
                    this.requestedFields, this.visit.PatientUid, null, extendedFieldParameters);
            }

            this.GetPlanInfo();
            this.GetVitalsInfoNewWay();

            // Attachment
            this.GetVisitAttachmentInfo();

            // case
            if (this.visit.PatientCaseUid != Guid.Empty)
            {
                // Case data is loaded only when the visit is linked to a patient case.
                using (CaseContentSource caseContentSource = new CaseContentSource())
                {
                    caseContentSource.UseContextObjects = this.UseContextObjects;
                    caseContentSource.RPNOptions = this.rpnOptions;
                    caseContentSource.NestedCall = true;
                    caseContentSource.Load(this.writer, "", this.objectContext,
                        this.requestedFields, this.visit.PatientCaseUid, null, fieldParameters);
                }
            }

            this.GetVisitConfidentialInfo();

            // Result tracking and both associated-order sections run only when their order lists
            // hold at least one entry; observations reuse the same associated-order list as the
            // notice section.
            if (this.orderList != null && this.orderList.Count > 0)
            {
                this.GetResultTrackingInfo(this.orderList);
            }

            // Notice And Acknowledgement:
            // Clinic created orders are considered as notified by default.
            if (NeedsVisitAssociatedResults() &&
                associatedOrderList != null &&
                associatedOrderList.Count > 0)
            {
                GetAssociatedOrderInfo(associatedOrderList);
            }

            // Observations
            if (NeedsObservationResults() &&
                associatedOrderList != null && associatedOrderList.Count > 0)
            {
                this.GetObservationOrderInfo(associatedOrderList);
            }

            this.GetAssessmentInfo(this.assessments);

            this.FormatInsuranceInfo();

            // Formatting of Referrals
            if (NeedsField(null, VisitContentSource.FieldNames.VisitReferredTo.ToString()))
                if (relations != null && relations.Count > 0)
                {
                    // Relations are copied into a list so that GetReferredToRelations can select
                    // the referred-to entries, which are written under this source's Prefix
                    // followed by the VisitReferredTo field name.
                    var temp = relations;
                    var javaList = temp?.ToList();

                    FormatReferrals(GetReferredToRelations(javaList), Prefix +
                        VisitContentSource.FieldNames.VisitReferredTo.ToString());
                }
                    
            // The full next-appointments list is always formatted as the last step, regardless of
            // the requested fields.
            FormatNextAppointmentsList(VisitContentSource.FieldNames.NextAppointmentsListAll.ToString());
        }
    }
}
