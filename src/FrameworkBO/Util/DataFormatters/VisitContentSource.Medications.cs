/*
 * Writes the medication sections of a visit's XML content: the visit's prescriptions in several
 * renderings, medications active before the visit, and medications discontinued in it. GetRxInfo
 * first runs the before-visit and discontinued writers, then writes the visit's Rx comments. It
 * groups the visit's RelVisitMedication records through SetupRelVisitRelations so that an addendum
 * record is followed by the record that points back to it. Each medication is rendered several
 * times through the FormatMedication overloads with different flags and collected into parallel
 * lists. Each list becomes an element with a FormattedText and a FormattedList child, written
 * through the shared writer; some element names get Prefix and others do not.
 */
using System;
using System.Text;
using Neo.Core;
using Neo.Framework;
using cyviRix.Prm.BusinessObject;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;


namespace FrameworkBO.Util.DataFormatters
{
    public partial class VisitContentSource : ContentSourceBase
    {
        /// <summary>
        /// Collects the visit's prescriptions into six parallel renderings plus an addendum
        /// summary. Each rendering is written as its own element only when it has content, so a
        /// visit without medications produces none of them.
        /// </summary>
        private void GetRxInfo()
        {
            // These two run before the NeedsRX gate and write their own elements, so their
            // sections appear even when the Rx sections are not needed.
            GetActiveMedsBeforeVisit();
            GetMedicationsDiscontinuedInVisit();

            if (!NeedsRX())
                return;

            StringBuilder sbRx = new StringBuilder("");
            StringBuilder sbRxList = new StringBuilder("");
            StringBuilder sbRxListNoAssoc = new StringBuilder("");
            StringBuilder sbRxAddSummary = new StringBuilder(""); // Does not show change info

            IEntityObjectList<VisitComment> visitRxComments = null;
            // Each kept comment adds five entries in a fixed order: text, uid as string, last
            // modifier uid, last modified date, and whether DisplayOrder is 1. Anything reading
            // the queue must take entries in groups of five in this order.
            Queue qComment = new Queue();

            // Only comments whose RXComment is not null are fetched; empty strings are filtered
            // out in the loop below.
            visitRxComments = visit.VisitCommentVisit.Find("RXComment != {0}", null);

            if (visitRxComments != null && visitRxComments.Count > 0)
            {
                // Sorting by DisplayOrder first makes the duplicate check below compare neighbours
                // in display order.
                visitRxComments.Sort("DisplayOrder", SortDirection.Ascending);

                string prevComment = "";

                foreach (VisitComment visitRxComment in visitRxComments)
                {
                    // Only consecutive repeats are dropped, because prevComment changes only when
                    // a comment is kept; the sequence A, A, B, A queues A, B, A.
                    if (IsNotEmptyString(visitRxComment.RXComment) && !SameText(prevComment, visitRxComment.RXComment))
                    {
                        prevComment = visitRxComment.RXComment;
                        qComment.Enqueue(visitRxComment.RXComment);
                        qComment.Enqueue(visitRxComment.VisitCommentUid.ToString());
                        qComment.Enqueue(visitRxComment.LastModifiedByUid);
                        qComment.Enqueue(visitRxComment.LastModifiedDate);
                        qComment.Enqueue(visitRxComment.DisplayOrder == 1);
                    }
                }

                // The copy is taken before ProcessCommentQueue runs, so the addendum pass gets
                // every entry whatever the first pass does to qComment.
                Queue qAddendumComment = new Queue(qComment);

                // useEncoding is a shared field, switched on only around the two comment passes;
                // the rest of this method runs with it false.
                useEncoding = true;
                ProcessCommentQueue(FieldNames.RXComment.ToString(), qComment);

                // Comment addendum notes are written only for completed visits.
                if (visit.IsCompleted)
                    ProcessCommentAddendumQueue(FieldNames.RXCommentAddendumNotes.ToString(), qAddendumComment); // Show addendum notes

                useEncoding = false;
            }

            // One list per output element. The first three can hold a medication line followed by
            // an optional comment line; the two short lists hold one entry per medication. The
            // tracking list holds a medication line followed by its tab-indented tracking lines.
            ArrayList rxList = new ArrayList();
            ArrayList rxDetailList = new ArrayList();
            ArrayList rxListNoAssociation = new ArrayList();

            ArrayList rxShortList = new ArrayList();
            ArrayList rxShortWithAssociationList = new ArrayList();

            ArrayList rxShortWithTrackingList = new ArrayList();

            if (visit.RelVisitMedicationVisit != null && visit.RelVisitMedicationVisit.Count > 0)
            {
                // This sort by the SIG's full text is the order SetupRelVisitRelations keeps for
                // its groups, and so the order of every list below.
                IEntityObjectList<RelVisitMedication> visitMedList = visit.RelVisitMedicationVisit.GetSortedList("MedicationSIG.FullTextSIG", SortDirection.Ascending);
                StringBuilder sbRxText = new StringBuilder("");
                StringBuilder sbRxTextAddendum = new StringBuilder("");
                StringBuilder sbNoAssocRxText = new StringBuilder("");

                // Each group starts with the record to show; any further entries are related
                // records, which may be null.
                List<List<RelVisitMedication>> relVisitMedications = SetupRelVisitRelations(visitMedList.ToList());

                for (int i = 0; i < relVisitMedications.Count; i++)
                {
                    if (relVisitMedications[i].Any())
                    {
                        // Only the group head drives the main text and comment lines; the other
                        // members appear only as italic child lines in the detail list.
                        RelVisitMedication relVisitMedication = relVisitMedications[i][0];

                        if (relVisitMedication.MedicationSIG != null)
                        {
                            // The builders are reused across groups, so they are cleared each
                            // time. A head that takes the else branch leaves sbRxText and
                            // sbNoAssocRxText empty and adds nothing to rxList or
                            // rxListNoAssociation.
                            sbRxText.Length = 0;
                            sbRxTextAddendum.Length = 0;
                            sbNoAssocRxText.Length = 0;

                            // A head with no addendum notes, or one flagged IsAddendum, is
                            // rendered in every variant. Any other head (addendum notes present
                            // but not itself an addendum) appears only in the detail list, in
                            // italics, and not in the short lists.
                            if (relVisitMedication.AddendumNotes == null || relVisitMedication.IsAddendum)
                            {
                                // The first call binds to the overload with needAssociation true
                                // and the third passes false. The two short-list calls use the
                                // full overload with the sixth argument true and differ only in
                                // needAssociation.
                                sbRxText.Append(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, null));
                                sbRxTextAddendum.Append(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, null, withAddendum: true));
                                sbNoAssocRxText.Append(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, false, null));
                                rxShortList.Add(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, false, null, true, MedicationStatus.Inactive, false));
                                rxShortWithAssociationList.Add(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, true, null, true, MedicationStatus.Inactive, false));
                                // Addendum heads also feed the summary with the short text just
                                // added; two addendum heads X and Y give "X; Y".
                                if (relVisitMedication.IsAddendum)
                                    sbRxAddSummary.Append((sbRxAddSummary.Length > 0 ? "; " : "") + rxShortList[rxShortList.Count - 1]);
                            }
                            else
                            {
                                // Without the regular variants this head contributes only this
                                // italic line, plus its comment and children, to the detail list.
                                sbRxTextAddendum.Append("<italic>" + FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, null, withAddendum: true) + "</italic>");
                            }

                            // Add comments
                            ArrayList commentList = new ArrayList();

                            // The same commentList feeds all three full lists, so each gets the
                            // same comment line. That line joins the applicable phrases with
                            // CommaSeparatedList using " and ", capitalizes it and ends it with a
                            // period and two spaces.
                            if (IsNotEmptyString(relVisitMedication.MedicationSIG.AuthorCode))
                                commentList.Add("authorization: " + relVisitMedication.MedicationSIG.AuthorCode);

                            if (IsNotEmptyString(relVisitMedication.Notes))
                                commentList.Add(FormatNotesString(relVisitMedication.Notes, "", false, relVisitMedication.LastModifiedByUid, relVisitMedication.LastModifiedDate));

                            if (relVisitMedication.MedicationSIG.IsSampleGiven)
                                commentList.Add("a sample was given");

                            if (relVisitMedication.MedicationSIG.DispenseAsWritten)
                                commentList.Add("ordered Dispense As Written");

                            if (relVisitMedication.MedicationSIG.BrandMedicallyNecessary)
                                commentList.Add("Brand Medically Necessary");

                            // RX1 - Full text, with separate comment lines (reg text, no Addendum)
                            if (sbRxText.Length > 0)
                            {
                                // The medication text and its comment line are separate list
                                // entries, so the FormattedList output puts the comment on its own
                                // line.
                                rxList.Add(sbRxText.ToString());

                                if (commentList.Count > 0)
                                    rxList.Add(FormatWithDelete(Capitalize(CommaSeparatedList(commentList, " and ") + ".  "), relVisitMedication.IsDelete));

                                // RX Tracking
                                if (rxTrackingList != null && rxTrackingList.Count > 0)
                                {
                                    // rxTrackingList is a field. The break keeps only the first
                                    // row whose RelVisitMedicationUid matches, and tracking lines
                                    // are added only for heads that produced regular text.
                                    foreach (ViewVisitMedication rxTrackRow in rxTrackingList)
                                    {
                                        if (relVisitMedication.RelVisitMedicationUid == rxTrackRow.RelVisitMedicationUid)
                                        {
                                            rxShortWithTrackingList.Add(FormatMedication(relVisitMedication.MedicationSIG, relVisitMedication, relVisitMedication.IsDelete, false, null, withAddendum: true));

                                            // A ClearingHouse of "None" is treated like a missing
                                            // one. The ePrescribe line is added whenever
                                            // SuccessfulNull has a value and shows ePrescribed.
                                            if (rxTrackRow.PharmacyUid != Guid.Empty)
                                                rxShortWithTrackingList.Add("<tab/>Pharmacy: " + rxTrackRow.Pharmacy);

                                            if (rxTrackRow.ClearingHouse != null && rxTrackRow.ClearingHouse != "None")
                                                rxShortWithTrackingList.Add("<tab/>Clearinghouse: " + rxTrackRow.ClearingHouse);

                                            if (rxTrackRow.ReadyToPrescribe != null && rxTrackRow.ReadyToPrescribe.Length > 0)
                                                rxShortWithTrackingList.Add("<tab/>Ready To Prescribe: " + rxTrackRow.ReadyToPrescribe);

                                            if (rxTrackRow.SuccessfulNull != null)
                                                rxShortWithTrackingList.Add("<tab/>ePrescribe Information: " + rxTrackRow.ePrescribed);

                                            if (rxTrackRow.SendResponse != null && rxTrackRow.SendResponse.Length > 0)
                                            {
                                                rxShortWithTrackingList.Add("<tab/>Response: " + rxTrackRow.SendResponse);
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            // RX2 - Full text, with separate comment lines (addendum notes)
                            if (sbRxTextAddendum.Length > 0)
                            {
                                // The detail list gets the addendum-aware text for every head,
                                // whichever branch it took above.
                                rxDetailList.Add(sbRxTextAddendum.ToString());

                                if (commentList.Count > 0)
                                    rxDetailList.Add(FormatWithDelete(Capitalize(CommaSeparatedList(commentList, " and ") + ".  "), relVisitMedication.IsDelete));

                                //For Addendum show all childs
                                for (int childIndex = 1; childIndex < relVisitMedications[i].Count; childIndex++)
                                {
                                    // Children start at index 1 because index 0 is the head. The
                                    // null check is needed because SetupRelVisitRelations stores
                                    // FirstOrDefault's result, which is null when no record points
                                    // back at the addendum.
                                    RelVisitMedication childRelVisitMedication = relVisitMedications[i][childIndex];

                                    if (childRelVisitMedication != null)
                                    {
                                        rxDetailList.Add("<italic><tab/>" + FormatMedication(childRelVisitMedication.MedicationSIG, childRelVisitMedication, childRelVisitMedication.IsDelete, null, withAddendum: true) + "</italic>");
                                    }
                                }
                            }

                            // sbNoAssocRxText is filled only in the regular branch, so heads that
                            // took the else branch never reach this list.
                            if (sbNoAssocRxText.Length > 0)
                            {
                                // RX3 - Full text, with separate comment lines on new lines (No associations, no Addendum)
                                rxListNoAssociation.Add(sbNoAssocRxText.ToString());

                                if (commentList.Count > 0)
                                    rxListNoAssociation.Add(FormatWithDelete(Capitalize(CommaSeparatedList(commentList, " and ") + ".  "), relVisitMedication.IsDelete));
                            }
                        }
                    }
                }

                // FormattedText is a plain concatenation of the entries with no separator, while
                // FormattedList joins the same entries with NewLineSeparatedList.
                for (int i = 0; i < rxList.Count; i++)
                {
                    sbRx.Append(rxList[i]);
                }

                for (int i = 0; i < rxDetailList.Count; i++)
                {
                    sbRxList.Append(rxDetailList[i]);
                }

                for (int i = 0; i < rxListNoAssociation.Count; i++)
                {
                    sbRxListNoAssoc.Append(rxListNoAssociation[i]);
                }
            }

            // sbRx is built from rxList, so both tests agree; the FormattedText child is preceded
            // by newlineInXml.
            if (sbRx.Length > 0 || rxList.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RX.ToString());

                if (sbRx.Length > 0)
                    FormatElement(FieldNames.FormattedText.ToString(), (this.newlineInXml) + sbRx.ToString(), false, false);

                if (rxList.Count > 0)
                    FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxList), false, false);

                writer.WriteEndElement();
            }

            // The RXDetail element is opened when either the detail text or rxList has content,
            // but its FormattedList child is written only when rxDetailList has entries.
            if (sbRxList.Length > 0 || rxList.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RXDetail.ToString());

                if (sbRxList.Length > 0)
                    FormatElement(FieldNames.FormattedText.ToString(), (this.newlineInXml) + sbRxList.ToString(), false, false);

                if (rxDetailList.Count > 0)
                    FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxDetailList), false, false);

                writer.WriteEndElement();
            }

            if (sbRxListNoAssoc.Length > 0 || rxListNoAssociation.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RXNoAssociation.ToString());

                if (sbRxListNoAssoc.Length > 0)
                    FormatElement(FieldNames.FormattedText.ToString(), (this.newlineInXml) + sbRxListNoAssoc.ToString(), false, false);

                if (rxListNoAssociation.Count > 0)
                    FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxListNoAssociation), false, false);

                writer.WriteEndElement();
            }

            // Short renderings use SemicolonSeparatedList for the text child and
            // NewLineSeparatedList for the list child.
            if (rxShortList.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RXShort.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(rxShortList), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxShortList), false, false);
                writer.WriteEndElement();
            }

            if (rxShortWithAssociationList.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RXShortWithAssociation.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(rxShortWithAssociationList), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxShortWithAssociationList), false, false);
                writer.WriteEndElement();
            }

            if (rxShortWithTrackingList.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.RXWithTracking.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(rxShortWithTrackingList), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(rxShortWithTrackingList), false, false);
                writer.WriteEndElement();
            }

            // The summary combines FormatAddendumNotes on the "; "-joined short texts with
            // FormatAddendumHistory over the related entity objects of the visit's medication
            // relation.
            if (sbRxAddSummary.Length > 0)
                FormatElement(FieldNames.RxAddendumNotes.ToString(), FormatAddendumNotes(sbRxAddSummary.ToString()) + FormatAddendumHistory(visit.RelVisitMedicationVisit.RelatedEntityObjects));
        }

        /// <summary>
        /// Returns groups in input order: single-record groups for current meds, and two-entry
        /// groups pairing an addendum with the record that points to it. For input A (current), B
        /// (IsAddendum), C (not current, ChangedTo = B) the result is [[A], [B, C]]; C heads no
        /// group.
        /// </summary>
        private List<List<RelVisitMedication>> SetupRelVisitRelations(List<RelVisitMedication> relVisitMedications)
        {
            //Holding data to use when creating groups
            List<RelVisitMedication> baseList = relVisitMedications.Where(x => x.AddendumNotes == null || !x.IsAddendum && x.RxWorkflowXML?.ChangedToRelVisitMedicationUid == null).ToList();
            // The filter above reads as AddendumNotes == null || (!IsAddendum && no ChangedTo
            // uid), because && binds tighter than ||; each of these records becomes a group of
            // one.
            List<Guid> curMedUids = baseList.Select(x => x.RelVisitMedicationUid).ToList(); //Get uids of current meds
            // Everything not in baseList: addendum records and records whose workflow points to
            // another record.
            List<RelVisitMedication> addendumList = relVisitMedications.Where(x => !curMedUids.Any(id => id == x.RelVisitMedicationUid)).ToList(); // Get all addendums
            // Only records flagged IsAddendum start groups; the rest can appear only as a group's
            // second member.
            List<RelVisitMedication> initAddendum = addendumList.Where(x => x.IsAddendum).ToList(); //Find addendums that are initAddendum
            List<List<RelVisitMedication>> groupedAddendumList = new List<List<RelVisitMedication>>();


            //Group addendums to their parents
            initAddendum.ForEach(x =>
            {
                List<RelVisitMedication> newList = new List<RelVisitMedication>();
                newList.Add(x);
                // The second member is the first remaining record whose
                // ChangedToRelVisitMedicationUid equals this addendum's uid, or null when none
                // matches. Any later match is dropped.
                newList.Add(addendumList.FirstOrDefault(a => a.RelVisitMedicationUid != null && a.RxWorkflowXML?.ChangedToRelVisitMedicationUid == x.RelVisitMedicationUid));
                groupedAddendumList.Add(newList);
            });

            //Add the current meds to the group
            baseList.ForEach(x =>
            {
                groupedAddendumList.Add(new List<RelVisitMedication>() { x });
            });

            //Sort meds based on the original sorting order
            List<List<RelVisitMedication>> orderedReturnList = new List<List<RelVisitMedication>>();

            // Rebuilds the groups in the caller's order. Each record that heads a group adds that
            // group, and records heading none are skipped, so no group is emitted twice for
            // distinct uids.
            relVisitMedications.ForEach(x =>
            {
                List<RelVisitMedication> list = groupedAddendumList.FirstOrDefault(group => group[0].RelVisitMedicationUid == x.RelVisitMedicationUid);

                if (list == null) return;

                orderedReturnList.Add(list);
            });

            return orderedReturnList;
        }


        /// <summary>
        /// Lists medications recorded outside this visit that have a NewerOnList status as of the
        /// visit date, in four renderings: full or short, each with or without associations. If
        /// none are listed and activeDateNoMeds is set, a "no medications" line is written instead.
        /// </summary>
        private void GetActiveMedsBeforeVisit()
        {
            if (!NeedsActiveMedsBeforeVisit())
                return;

            StringBuilder sb = new StringBuilder("");
            ArrayList medsList = new ArrayList();
            ArrayList medsListShort = new ArrayList();
            ArrayList medsListShortWithAssociations = new ArrayList();
            ArrayList medsListWithAssociations = new ArrayList();

            DateTime maxModifiedDate = DateTime.MinValue;

            if (medsNotThisVisit.Count > 0)
            {
                foreach (RelPatientMedication relPatientMed in medsNotThisVisit)
                {
                    MedicationSIG medSIG = relPatientMed.MedicationSIG;
                    RelVisitMedication relVisitMedication = relPatientMed.RelVisitMedication;

                    // Patient medications without a SIG are skipped entirely.
                    if (medSIG != null)
                    {
                        // struck out visits don't appear on other visit notes.
                        if (relPatientMed.EnteredFromVisit == null || relPatientMed.EnteredFromVisit.VisitTypeUid != SystemGuid.VisitType_StrikeOut || rpnOptions.ShowStruckOutVisits)
                        {
                            // Status is taken as of this visit's date, and only the two
                            // NewerOnList statuses are listed. A stopped one is passed as deleted
                            // so it renders like a removed entry.
                            MedicationStatus medStatus = medSIG.GetMedicationStatus((DateTime)visit.VisitDate);

                            if (medStatus == MedicationStatus.Active_NewerOnList || medStatus == MedicationStatus.Stopped_NewerOnList)
                            {
                                // medStatus == MedicationStatus.Active_NewerOnList - the medication is active in a newer visit than the current visit's note
                                // medStatus == MedicationStatus.Stopped_NewerOnList - the medication is stopped in a newer visit than the current visit's note

                                string text = FormatMedication(medSIG, relVisitMedication, (medStatus == MedicationStatus.Stopped_NewerOnList), false, relPatientMed.Notes, false, medStatus, false);

                                // The other three renderings are built only when the full text is
                                // non-empty, so all four lists grow together.
                                if (text.Length > 0)
                                {
                                    string textShort = FormatMedication(medSIG, relVisitMedication, (medStatus == MedicationStatus.Stopped_NewerOnList), false, relPatientMed.Notes, true, medStatus, false);
                                    string textWithAssociations = FormatMedication(medSIG, relVisitMedication, (medStatus == MedicationStatus.Stopped_NewerOnList), true, relPatientMed.Notes, false, medStatus, false);
                                    string textShortWithAssociations = FormatMedication(medSIG, relVisitMedication, (medStatus == MedicationStatus.Stopped_NewerOnList), true, relPatientMed.Notes, true, medStatus, false);



                                    if (relPatientMed.LastModifiedDate.CompareTo(maxModifiedDate) > 0)
                                        maxModifiedDate = relPatientMed.LastModifiedDate;

                                    // Medications entered from a private visit get privateBanner
                                    // prefixed in all four renderings.
                                    if (relPatientMed.EnteredFromVisit != null && relPatientMed.EnteredFromVisit.VisitTypeUid == SystemGuid.VisitType_Private)
                                    {
                                        medsList.Add(privateBanner + text);
                                        medsListWithAssociations.Add(privateBanner + textWithAssociations);
                                        medsListShort.Add(privateBanner + textShort);
                                        medsListShortWithAssociations.Add(privateBanner + textShortWithAssociations);
                                    }
                                    else
                                    {
                                        medsList.Add(text);
                                        medsListWithAssociations.Add(textWithAssociations);
                                        medsListShort.Add(textShort);
                                        medsListShortWithAssociations.Add(textShortWithAssociations);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // DateTime.MinValue means no "no medications" date is set. The fallback line is used
            // only when nothing else was listed, and goes into all four lists.
            if (activeDateNoMeds != DateTime.MinValue && medsList.Count == 0)
            {
                medsList.Add("Patient indicated no medications as of " + activeDateNoMeds.ToShortDateString());
                medsListShort.Add("Patient indicated no medications as of " + activeDateNoMeds.ToShortDateString());
                medsListWithAssociations.Add("Patient indicated no medications as of " + activeDateNoMeds.ToShortDateString());
                medsListShortWithAssociations.Add("Patient indicated no medications as of " + activeDateNoMeds.ToShortDateString());
            }

            // The full rendering's text child is a separator-free concatenation, unlike the short
            // ones, which are semicolon-separated.
            if (medsList.Count > 0)
            {
                sb.Length = 0;

                for (int i = 0; i < medsList.Count; i++)
                {
                    sb.Append(medsList[i]);
                }

                // These first two element names are written without Prefix, while the two
                // association variants below use it.
                writer.WriteStartElement(FieldNames.ActiveMedicationBeforeVisit.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), sb.ToString(), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(medsList), false, false);
                writer.WriteEndElement();
            }

            if (medsListShort.Count > 0)
            {
                writer.WriteStartElement(FieldNames.ActiveMedicationBeforeVisitShort.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(medsListShort), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(medsListShort), false, false);
                writer.WriteEndElement();
            }

            if (medsListShortWithAssociations.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.ActiveMedicationBeforeVisitShortWithAssociations.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(medsListShortWithAssociations), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(medsListShortWithAssociations), false, false);
                writer.WriteEndElement();
            }

            if (medsListWithAssociations.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.ActiveMedicationBeforeVisitWithAssociations.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), SemicolonSeparatedList(medsListWithAssociations), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(medsListWithAssociations), false, false);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one element listing medications discontinued in this visit, or nothing when the
        /// gate is off or medsDiscontinuedThisVisit is null or empty.
        /// </summary>
        private void GetMedicationsDiscontinuedInVisit()
        {
            if (!NeedsDiscontinuedMedsInVisit())
                return;

            if (medsDiscontinuedThisVisit == null || medsDiscontinuedThisVisit.Count == 0)
                return;

            ArrayList medsList = new ArrayList();
            // Stays null for every call, so FormatMedication receives no visit relation here;
            // entries are rendered with needAssociation false and not marked deleted.
            RelVisitMedication relVisitMedication = null;

            foreach (MedicationSIG medSIG in medsDiscontinuedThisVisit)
            {
                medsList.Add(FormatMedication(medSIG, relVisitMedication, false, false, null));
            }

            StringBuilder sbDiscontinued = new StringBuilder();

            if (medsList.Count > 0)
            {
                sbDiscontinued.Length = 0;

                for (int i = 0; i < medsList.Count; i++)
                {
                    sbDiscontinued.Append(medsList[i]);
                }

                writer.WriteStartElement(FieldNames.MedicationDiscontinuedInVisit.ToString());
                FormatElement(FieldNames.FormattedText.ToString(), sbDiscontinued.ToString(), false, false);
                FormatElement(FieldNames.FormattedList.ToString(), NewLineSeparatedList(medsList), false, false);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A call whose fourth argument is null or a string binds here, while a bool fourth
        /// argument binds to the next overload. This one fixes needAssociation true, the sixth flag
        /// false and status Inactive.
        /// </summary>
        private string FormatMedication(MedicationSIG medSIG, RelVisitMedication relVisitMedication, bool isDeleted, string notes, bool withAddendum = false)
        {
            return FormatMedication(medSIG, relVisitMedication, isDeleted, true, notes, false, MedicationStatus.Inactive, withAddendum);
        }

        /// <summary>
        /// Same defaults as above, but the caller chooses needAssociation.
        /// </summary>
        private string FormatMedication(MedicationSIG medSIG, RelVisitMedication relVisitMedication, bool isDeleted, bool needAssociation, string notes, bool withAddendum = false)
        {
            return FormatMedication(medSIG, relVisitMedication, isDeleted, needAssociation, notes, false, MedicationStatus.Inactive, withAddendum);
        }
    }
}
