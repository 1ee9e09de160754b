/*
 * Produces the service-site and assessment parts of a visit's XML output, and decides which
 * optional data blocks a template needs. The service-site writer picks the first source that
 * exists: the visit's own site, then the provider's default site, then the practice settings. It
 * writes name, address, phones and, for the visit's own site only, a place-of-service code. Each
 * Needs method checks whether a field-list string contains certain field names and stores its
 * answer in the shared Needs dictionary. After that, the first non-null call decides the answer
 * for the rest of the object's life.
 */
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace FrameworkBO.Util.DataFormatters
{
    #region VisitContentSource
    public partial class VisitContentSource : ContentSourceBase
    {

        #region protected methods

        #region format non-repeating elements

        #region service site _____________________________________

        /// <summary>
        /// Does nothing unless NeedsField reports that VisitServiceSite is wanted. Otherwise it
        /// writes from exactly one of the three sources, so a visit with its own site never mixes
        /// in the provider's default site or the practice settings.
        /// </summary>
        private void FormatVisitServiceSiteInformation()
        {
            // The null field list defers to NeedsField's own handling of null. This method never
            // passes a template string itself.
            if (NeedsField(null, "VisitServiceSite"))
            {
                // The visit's own site is the only branch that also writes ServiceSitePOS, and
                // only when a site type is set.
                if (visit.ServiceSite != null)
                {
                    // Prefers FormalName and falls back to Name when IsNotEmptyString rejects
                    // FormalName, so the VisitServiceSiteName element is always written once a
                    // site is found.
                    if (IsNotEmptyString(visit.ServiceSite.FormalName))
                        FormatElement(FieldNames.VisitServiceSiteName.ToString(), visit.ServiceSite.FormalName);
                    else
                        FormatElement(FieldNames.VisitServiceSiteName.ToString(), visit.ServiceSite.Name);

                    // Address and phone elements are optional; a missing Address or Phone1 simply
                    // omits that block instead of writing empty elements.
                    if (visit.ServiceSite.Address != null)
                        FormatAddress("VisitServiceSite", visit.ServiceSite.Address);

                    // Only Phone1 is tested here; Phone2 to Phone4 are passed through even when
                    // null, and FormatServiceSitePhone skips those without a number.
                    if (visit.ServiceSite.Phone1 != null)
                        FormatServiceSitePhone(visit.ServiceSite.Phone1, visit.ServiceSite.Phone2, visit.ServiceSite.Phone3, visit.ServiceSite.Phone4);

                    // ANSICode is written as it is; the site type object must exist, but the code
                    // itself is not checked for empty.
                    if (visit.ServiceSite.ServiceSiteType != null)
                        FormatElement("ServiceSitePOS", visit.ServiceSite.ServiceSiteType.ANSICode);
                }
                else if (visit.Provider.DefaultServiceSite != null)
                {
                    // Same name rule as the visit's own site: FormalName when it is not empty,
                    // otherwise Name.
                    if (IsNotEmptyString(visit.Provider.DefaultServiceSite.FormalName))
                        FormatElement(FieldNames.VisitServiceSiteName.ToString(), visit.Provider.DefaultServiceSite.FormalName);
                    else
                        FormatElement(FieldNames.VisitServiceSiteName.ToString(), visit.Provider.DefaultServiceSite.Name);
                    // This branch writes no ServiceSitePOS element, even if the default site has a
                    // type.
                    if (visit.Provider.DefaultServiceSite.Address != null)
                        FormatAddress("VisitServiceSite", visit.Provider.DefaultServiceSite.Address);

                    // The default site's four phones go through the same de-duplicating phone
                    // writer as the visit's own site.
                    if (visit.Provider.DefaultServiceSite.Phone1 != null)
                        FormatServiceSitePhone(visit.Provider.DefaultServiceSite.Phone1, visit.Provider.DefaultServiceSite.Phone2, visit.Provider.DefaultServiceSite.Phone3, visit.Provider.DefaultServiceSite.Phone4);
                }
                else
                {
                    // Last fallback; when practiceSettings is null too, no service-site elements
                    // are written at all.
                    if (practiceSettings != null)
                    {
                        // Name is written without the FormalName check used for real sites, and
                        // without testing it for empty.
                        FormatElement(FieldNames.VisitServiceSiteName.ToString(), practiceSettings.Name);
                        // The practice address is written under the same VisitServiceSite prefix,
                        // so templates see the same element names whichever source was used.
                        if (practiceSettings.MainAddress != null)
                            FormatAddress("VisitServiceSite", practiceSettings.MainAddress);

                        // The practice has a single main phone, so the other three slots are
                        // passed as null.
                        if (practiceSettings.MainPhone != null)
                            FormatServiceSitePhone(practiceSettings.MainPhone, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a VisitServiceSitePhones wrapper with one element per distinct phone type, a
        /// MainPhone element, and an AllPhone summary. Example: if the types come out as Office,
        /// Fax, Office with numbers 1000, 2000, 3000, it writes VisitServiceSiteOfficePhone 1000,
        /// VisitServiceSiteMainPhone 1000 and VisitServiceSiteFaxPhone 2000. The AllPhone text is
        /// "Office: 1000 Fax: 2000", and the third number is dropped.
        /// </summary>
        private void FormatServiceSitePhone(Phone phone1, Phone phone2, Phone phone3, Phone phone4)
        {
            // Types already written. Element names are built from the type, so writing a type
            // twice would produce two elements with the same name.
            List<String> types = new List<string>();
            // Builds the AllPhone text as "Type: number" pairs separated by single spaces.
            StringBuilder sb = new StringBuilder("");
            // The whole block, including the wrapper element, depends on phone1 having a non-empty
            // number. If phone1 has none, phones 2 to 4 are ignored even when they have numbers.
            if ((phone1 != null) && (phone1.PhoneNumber != null) && (phone1.PhoneNumber.Length > 0))
            {
                // Opens the wrapper. Every FormatElement call up to the matching WriteEndElement
                // is nested inside it, so that call must stay inside this if-block.
                writer.WriteStartElement(Prefix + FieldNames.VisitServiceSitePhones.ToString());
                // The phone type becomes part of an element name, so it must first be made into a
                // valid XML name.
                string type = MakeValidXMLName(phone1.PhoneType);
                types.Add(type);
                // phone1 is always added, because the types list is empty at this point.
                FormatElement("VisitServiceSite" + type + "Phone", phone1.PhoneNumber);
                // Written only for phone1, so MainPhone always mirrors the first slot, whatever
                // its type.
                FormatElement("VisitServiceSiteMainPhone", phone1.PhoneNumber);
                sb.Append(type + ": " + phone1.PhoneNumber);
                // Later phones are written only if their type has not been seen. The first phone
                // of a type wins, and later phones of that type are left out of both the per-type
                // elements and AllPhone.
                if ((phone2 != null) && (phone2.PhoneNumber != null) && (phone2.PhoneNumber.Length > 0))
                {
                    // Each later phone repeats the same three steps: validate the name, test it
                    // for a duplicate, then write the element and append to AllPhone.
                    type = MakeValidXMLName(phone2.PhoneType);
                    if (!types.Contains(type))
                    {
                        types.Add(type);
                        FormatElement("VisitServiceSite" + type + "Phone", phone2.PhoneNumber);
                        sb.Append(" " + type + ": " + phone2.PhoneNumber);
                    }
                }
                // Third slot, handled the same way and checked against types from slots one and
                // two.
                if ((phone3 != null) && (phone3.PhoneNumber != null) && (phone3.PhoneNumber.Length > 0))
                {
                    type = MakeValidXMLName(phone3.PhoneType);
                    if (!types.Contains(type))
                    {
                        types.Add(type);
                        FormatElement("VisitServiceSite" + type + "Phone", phone3.PhoneNumber);
                        sb.Append(" " + type + ": " + phone3.PhoneNumber);
                    }
                }
                // Fourth slot, checked against every type collected so far.
                if ((phone4 != null) && (phone4.PhoneNumber != null) && (phone4.PhoneNumber.Length > 0))
                {
                    type = MakeValidXMLName(phone4.PhoneType);
                    if (!types.Contains(type))
                    {
                        types.Add(type);
                        FormatElement("VisitServiceSite" + type + "Phone", phone4.PhoneNumber);
                        sb.Append(" " + type + ": " + phone4.PhoneNumber);
                    }
                }

                // Trim only removes surrounding whitespace. The separators between pairs are
                // already single spaces added before each later pair.
                if (sb.Length > 0)
                    FormatElement("VisitServiceSiteAllPhone", sb.ToString().Trim());

                // Closes the VisitServiceSitePhones wrapper opened above.
                writer.WriteEndElement();
            }
        }

        #endregion service site ___________________________________

        /// <summary>
        /// Flattens assessment form items into one AssessmentForms element made of inline markup.
        /// It runs only when NeedsAssessments is true and the list has at least one item. Items are
        /// grouped by name only where they are adjacent.
        /// </summary>
        private void GetAssessmentInfo(IEntityObjectList<VisitAssessmentForm> assessments)
        {
            // Passing null returns the cached answer if an earlier call stored one, and true
            // otherwise.
            if (NeedsAssessments(null))
            {
                // An empty or null list writes no AssessmentForms element at all, not an empty
                // one.
                if ((assessments != null) && (assessments.Count > 0))
                {
                    // Collects markup text; bold and newline tags are appended as literal text
                    // inside the element value.
                    StringBuilder assessmentForms = new StringBuilder();
                    // Holds the name of the previous item, so a heading is written each time the
                    // name changes.
                    string assessmentGroup = "";
                    // Items keep the list's order. Names A, A, B, A produce headings A, B, A, so a
                    // name appears twice when its items are not next to each other.
                    foreach (VisitAssessmentForm item in assessments)
                    {
                        // Compares with the previous item's name only, not with every name seen so
                        // far.
                        if (assessmentGroup != item.Name)
                        {
                            //add new form name break
                            assessmentForms.Append("<bold>" + item.Name + "</bold> <newline/>");
                            // Remembered so that the following items with this name add no second
                            // heading.
                            assessmentGroup = item.Name;
                        }
                        // continue with another item for the same form
                        assessmentForms.Append(tableSeparator + item.Text + newlineInXml);
                    }
                    // Written once, after all items, as a single element value.
                    FormatElement(FieldNames.AssessmentForms.ToString(), assessmentForms.ToString());
                }
            }
        }

        #endregion format non-repeating elements

        #region NeedsBlocks

        /// <summary>
        /// The Needs methods below all follow one pattern. Return the cached answer from Needs if
        /// present; return true without caching for a null field list; otherwise test the string
        /// with Contains, cache the result and return it. Because of the cache, only the first
        /// non-null call's fields are looked at.
        /// </summary>
        private bool NeedsSignatures(string fields)
        {
            // Overwritten by TryGetValue whether or not the key is found. A cache miss leaves it
            // false.
            bool result = false;
            // A cached answer is returned before fields is looked at, so a different field list
            // passed later has no effect.
            if (Needs.TryGetValue("NeedsSignatures", out result))
                return result;
            // A null list means no template filter, so every block is treated as needed. This
            // answer is not cached, so a later non-null call can still decide.
            if (fields == null)
                return true;
            // A plain substring test, so any field whose name contains "Signature" counts, as does
            // the approval-status field.
            if (fields.Contains("Signature"))
                result = true;
            else if (fields.Contains(FieldNames.VisitApprovalStatus.ToString()))
                result = true;
            // Each method uses its own key. A key shared with another method would make both
            // return the same stored answer.
            Needs.Add("NeedsSignatures", result);
            return result;
        }

        /// <summary>
        /// Chief complaint and HPI block. Any one of the listed field names, including the
        /// internal-notes field, makes it needed.
        /// </summary>
        private bool NeedsCCHPI(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsCCHPI", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.CCHPI.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.CCPhrase.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.CCHPIClause.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.OtherCC.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.CCAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.CCComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.CCPhraseNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.HPIComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.HPIAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.InternalNotes.ToString()))
                result = true;
            Needs.Add("NeedsCCHPI", result);
            return result;
        }

        /// <summary>
        /// The ROS block is needed if the field list contains any of its paragraph variants, its
        /// comment or its addendum field.
        /// </summary>
        private bool NeedsROS(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsROS", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.ROSParagraph.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ROSComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ROSParagraphComplaintsOnly.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ROSParagraphDeniesOnly.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ROSAddendumNotes.ToString()))
                result = true;
            Needs.Add("NeedsROS", result);
            return result;
        }

        /// <summary>
        /// The PE block is needed for the PE field itself, the abnormal paragraph, the comment or
        /// addendum notes.
        /// </summary>
        private bool NeedsPE(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsPE", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.PE.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PEAbnormalParagraph.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PEComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PEAddendumNotes.ToString()))
                result = true;
            Needs.Add("NeedsPE", result);
            return result;
        }

        /// <summary>
        /// Besides the DX fields, the DSM-IV DX field also turns this block on, so asking for
        /// DSMIVDX loads both DX and DSM DX data.
        /// </summary>
        private bool NeedsDX(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsDX", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.DX.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DXComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DXWithCodes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DXAssociationParagraph.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DxAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DSMIVDX.ToString()))
                result = true;
            Needs.Add("NeedsDX", result);
            return result;
        }

        /// <summary>
        /// Narrower than NeedsDX: only the DSM-IV DX field name counts here.
        /// </summary>
        private bool NeedsDSMDX(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsDSMDX", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.DSMIVDX.ToString()))
                result = true;
            Needs.Add("NeedsDSMDX", result);
            return result;
        }

        /// <summary>
        /// Services-ordered block. ABNProcedures is tested last in the else-if chain, so it is
        /// reached only when none of the other fields matched.
        /// </summary>
        private bool NeedsSO(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsSO", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.ServicesOrdered.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ServicesOrderedComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ServicesOrderedWithCodes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SOAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SODxAssociations.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SOResults.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ABNProcedures.ToString()))
            {
                // The return value is ignored. The call is made so that NeedsABNProcedures stores
                // its answer in Needs now, with this same field list. When an earlier branch
                // matched, that is not done here.
                NeedsABNProcedures(fields);
                result = true;
            }

            Needs.Add("NeedsSO", result);
            return result;
        }

        /// <summary>
        /// Services-performed block; same pattern as NeedsSO, including the ABNProcedures side
        /// effect.
        /// </summary>
        private bool NeedsSP(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsSP", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.ServicesPerformed.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ServicesPerformedComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ServicesPerformedWithCodes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SPAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SPDxAssociations.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SPEandMComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.SPResults.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ABNProcedures.ToString()))
            {
                // Stores the ABN answer with this field list. Whichever of NeedsSO or NeedsSP gets
                // here first decides the stored value.
                NeedsABNProcedures(fields);
                result = true;
            }

            Needs.Add("NeedsSP", result);
            return result;
        }

        /// <summary>
        /// Unlike the other Needs methods, a null field list gives false here. ABN data is
        /// therefore loaded only when the field is named explicitly or was already cached.
        /// </summary>
        private bool NeedsABNProcedures(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsABNProcedures", out result))
                return result;
            if (fields == null)
                return false;
            if (fields.Contains(FieldNames.ABNProcedures.ToString()))
                result = true;
            Needs.Add("NeedsABNProcedures", result);
            return result;
        }

        /// <summary>
        /// True when either the ordered-history or the performed-history field is present.
        /// </summary>
        private bool NeedsServicesHistory(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsServicesHistory", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.ServicesOrderedHistory.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ServicesPerformedHistory.ToString()))
                result = true;
            Needs.Add("NeedsServicesHistory", result);
            return result;
        }

        /// <summary>
        /// Prescription block. Besides the RX variants, it is turned on by DXAssociationParagraph,
        /// so that paragraph loads both DX and RX data.
        /// </summary>
        private bool NeedsRX(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsRX", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.RX.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.RXNoAssociation.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.RXShort.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.RXShortWithAssociation.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.RxAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.DXAssociationParagraph.ToString()))
                result = true;
            Needs.Add("NeedsRX", result);
            return result;
        }

        /// <summary>
        /// Tracking data is requested separately from NeedsRX, and only by the RXWithTracking
        /// field.
        /// </summary>
        private bool NeedsRXTracking(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsRXTracking", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.RXWithTracking.ToString()))
                result = true;
            Needs.Add("NeedsRXTracking", result);
            return result;
        }

        /// <summary>
        /// Set by one field only: the list of medications active before the visit.
        /// </summary>
        private bool NeedsActiveMedsBeforeVisit(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsActiveMedsBeforeVisit", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.ActiveMedicationBeforeVisit.ToString()))
                result = true;
            Needs.Add("NeedsActiveMedsBeforeVisit", result);
            return result;
        }

        /// <summary>
        /// Set by one field only: the medications discontinued during the visit.
        /// </summary>
        private bool NeedsDiscontinuedMedsInVisit(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsDiscontinuedMedsInVisit", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.MedicationDiscontinuedInVisit.ToString()))
                result = true;
            Needs.Add("NeedsDiscontinuedMedsInVisit", result);
            return result;
        }

        /// <summary>
        /// Vital names are user-defined, so the match is done against the names in standaloneVitals
        /// before the fixed vitals fields are checked.
        /// </summary>
        private bool NeedsVitals(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsVitals", out result))
                return result;
            if (fields == null)
                return true;
            // for vitals, we have free-form names, so cycle thru all the vitals names
            ICollection c = standaloneVitals.Values;
            // Stops at the first vital whose converted name occurs in the field list; one match is
            // enough.
            foreach (string value in c)
            {
                // The raw value is converted with MakeValidXMLNameRemoveSpaces before matching, so
                // a name containing spaces is looked for in its spaceless XML-name form.
                string valueInXml = MakeValidXMLNameRemoveSpaces(value);
                if (fields.Contains(valueInXml))
                {
                    result = true;
                    break;
                }

            }
            // for vitals, we also have fixed names
            if (!result)
            {
                // Fixed field names are checked only when no free-form vital matched. DSMIVDX is
                // among them, so that field also loads vitals.
                if (fields.Contains(FieldNames.VitalsComment.ToString()))
                    result = true;
                else if (fields.Contains(FieldNames.DSMIVDX.ToString()))
                    result = true;
                else if (fields.Contains(FieldNames.VitalsAddendumNotes.ToString()))
                    result = true;
            }

            Needs.Add("NeedsVitals", result);
            return result;
        }

        /// <summary>
        /// Plan block: patient instructions, plan comment and paragraph, return-visit time,
        /// instruction addendum notes or articulated plan text.
        /// </summary>
        private bool NeedsPlan(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsPlan", out result))
                return result;
            if (fields == null)
                return true;

            if (fields.Contains(FieldNames.PatientInstruction.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PlanComment.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PlanParagraph.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ReturnVisitTime.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PatientInstruction.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.PatientInstructionAddendumNotes.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.ArticulatedPlanText.ToString()))
                result = true;
            Needs.Add("NeedsPlan", result);
            return result;
        }

        /// <summary>
        /// Either the visit attachments field or the attachments-to-visit list field makes this
        /// true.
        /// </summary>
        private bool NeedsAttachments(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsAttachments", out result))
                return result;
            if (fields == null)
                return true;

            if (fields.Contains(FieldNames.VisitAttachments.ToString()))
                result = true;
            else if (fields.Contains(FieldNames.AttachmentsToVisitList.ToString()))
                result = true;
            Needs.Add("NeedsAttachments", result);
            return result;
        }

        /// <summary>
        /// Result-tracking data; only the ResultTracking field triggers it.
        /// </summary>
        private bool NeedsResults(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsResults", out result))
                return result;
            if (fields == null)
                return true;

            if (fields.Contains(FieldNames.ResultTracking.ToString()))
                result = true;

            Needs.Add("NeedsResults", result);
            return result;
        }

        
        /// <summary>
        /// Kept apart from NeedsResults: only the results-associated-with-this-visit field counts.
        /// </summary>
        private bool NeedsVisitAssociatedResults(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsVisitAssociatedResults", out result))
                return result;
            if (fields == null)
                return true;

            if (fields.Contains(FieldNames.ResultsAssociatedThisVisit.ToString()))
                result = true;

            Needs.Add("NeedsVisitAssociatedResults", result);
            return result;
        }

        /// <summary>
        /// Observation values have their own flag, set by the ObservationValues field only.
        /// </summary>
        private bool NeedsObservationResults(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsObservationResults", out result))
                return result;
            if (fields == null)
                return true;

            if (fields.Contains(FieldNames.ObservationValues.ToString()))
                result = true;

            Needs.Add("NeedsObservationResults", result);
            return result;
        }

        /// <summary>
        /// A substring test on "Provider", so any field containing that word counts, including the
        /// rendering, referring and refer-to provider fields tested below.
        /// </summary>
        private bool NeedsProvider(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsProvider", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("Provider"))
                result = true;
            Needs.Add("NeedsProvider", result);
            return result;
        }

        /// <summary>
        /// Matches fields containing "RenderingProvider". A list that makes this true also makes
        /// NeedsProvider true.
        /// </summary>
        private bool NeedsRenderingProvider(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsRenderingProvider", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("RenderingProvider"))
                result = true;
            Needs.Add("NeedsRenderingProvider", result);
            return result;
        }

        /// <summary>
        /// Looks for "ReferredByProvider"; the method name says referring, but this literal is what
        /// is matched.
        /// </summary>
        private bool NeedsReferringProvider(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsReferringProvider", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("ReferredByProvider"))
                result = true;
            Needs.Add("NeedsReferringProvider", result);
            return result;
        }

        /// <summary>
        /// Either the "ReferToProvider" or the "ReferralProvider" substring counts.
        /// </summary>
        private bool NeedsReferToProviders(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsReferToProviders", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("ReferToProvider"))
                result = true;
            else if (fields.Contains("ReferralProvider"))
                result = true;
            Needs.Add("NeedsReferToProviders", result);
            return result;
        }

        

        /// <summary>
        /// Broad substring tests. Any field containing History, Histories, Allergy, Active,
        /// StandingOrder or SpecialtyQAndA loads history data.
        /// </summary>
        private bool NeedsHistory(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsHistory", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("History"))
                result = true;
            else if (fields.Contains("Histories"))
                result = true;
            else if (fields.Contains("Allergy"))
                result = true;
            else if (fields.Contains("Active"))
                result = true;
            else if (fields.Contains("StandingOrder"))
                result = true;
            else if (fields.Contains("SpecialtyQAndA"))
                result = true;
            Needs.Add("NeedsHistory", result);
            return result;
        }

        /// <summary>
        /// Any field containing "Appointment" counts, so NextAppointment fields make this true as
        /// well.
        /// </summary>
        private bool NeedsAppointment(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsAppointment", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("Appointment"))
                result = true;
            Needs.Add("NeedsAppointment", result);
            return result;
        }

        /// <summary>
        /// Matches the "NextAppointment" substring, which also occurs in longer next-appointment
        /// field names.
        /// </summary>
        private bool NeedsNextAppointment(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsNextAppointment", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("NextAppointment"))
                result = true;
            Needs.Add("NeedsNextAppointment", result);
            return result;
        }

        /// <summary>
        /// Caches under the field name itself, not a "Needs..." key. That name must not be used as
        /// a key anywhere else in Needs.
        /// </summary>
        private bool NeedsNextAppointmentAll(string fields)
        {
            string key = FieldNames.NextAppointmentsListAll.ToString();
            bool result = false;
            if (Needs.TryGetValue(key, out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.NextAppointmentsListAll.ToString()))
                result = true;
            Needs.Add(key, result);
            return result;
        }

        /// <summary>
        /// True when either reimbursement-rule services field, the paragraph or the
        /// codes-and-reasons field, is present.
        /// </summary>
        private bool NeedsReimbursementRules(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsReimbursementRules", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("ReimbursementRuleServicesParagraph"))
                result = true;
            else if (fields.Contains("ReimbursementRuleServicesCodesAndReasons"))
                result = true;
            Needs.Add("NeedsReimbursementRules", result);
            return result;
        }

        /// <summary>
        /// Also called with null by GetAssessmentInfo, which then gets the cached answer if one
        /// exists and true otherwise.
        /// </summary>
        private bool NeedsAssessments(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("NeedsAssessments", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("AssessmentForms"))
                result = true;
            Needs.Add("NeedsAssessments", result);
            return result;
        }

        /// <summary>
        /// Caches under "VisitAccount", the same text it searches for, so any field containing
        /// VisitAccount turns it on.
        /// </summary>
        private bool NeedsVisitAccountFields(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue("VisitAccount", out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains("VisitAccount"))
                result = true;
            Needs.Add("VisitAccount", result);
            return result;
        }
        
        /// <summary>
        /// Like NeedsNextAppointmentAll, it uses the field name as both the cache key and the
        /// search text.
        /// </summary>
        private bool NeedsConfidentialNote(string fields)
        {
            bool result = false;
            if (Needs.TryGetValue(FieldNames.VisitConfidentialNote.ToString(), out result))
                return result;
            if (fields == null)
                return true;
            if (fields.Contains(FieldNames.VisitConfidentialNote.ToString()))
                result = true;
            Needs.Add(FieldNames.VisitConfidentialNote.ToString(), result);
            return result;
        }
        #endregion NeedsBlocks

        #endregion protected methods
    }
    #endregion VisitContentSource
}
