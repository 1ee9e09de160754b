/*
 * Writes patient history data as nested XML elements through the shared writer: the history
 * comment and its addendum trail, per-group history question tables, problem lists, due
 * health-maintenance rules and vital-sign tables. Each top-level method checks its own gate or
 * input, then opens its outer element. It writes header elements before any row elements and
 * closes everything it opened before returning. The methods share the content source's state:
 * writer, asOfDate, visitCompletedDate, withinVisit, Prefix, _fieldName, the loaded lists and the
 * RTF encoding flag. The problem and vitals methods build plain string arrays first and hand them
 * to a shared table formatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


using Neo.Framework;
using Neo.Core;

using cyviRix.Prm.BusinessObject;
using System.Linq;
using FrameworkBO.Util.Observation;

namespace FrameworkBO.Util.DataFormatters
{
    public partial class HistoryContentSource : ContentSourceBase
    {
        /// <summary>
        /// Writes the single comment in effect on asOfDate, then, when a visit completion date is
        /// known and the latest edit is on or after it, the whole addendum trail as an rtftextlist.
        /// </summary>
        void GetPatientHistoryComment(IEntityObjectList<PatientHistoryComment> commentList)
        {
            // The flag stays on for every FormatRtfString call below and is cleared only at the
            // very end of the method.
            useEncoding = true;

            if((commentList != null) && (commentList.Count > 0) && (NeedsHistoryComment()))
            {
                // get the most recent comment for the date


                // first find the most recent active with no inactive date
                foreach(PatientHistoryComment comment in commentList)
                {
                    // A comment whose inactive date equals its active date is skipped outright;
                    // comments with no active date are never chosen by this loop.
                    if(comment.ActiveDate.HasValue)
                        if((comment.InactiveDate.HasValue) && (comment.InactiveDate == comment.ActiveDate))
                        {
                            continue;
                        }
                    // The comment qualifies when it became active on or before asOfDate and either
                    // has no inactive date or went inactive after asOfDate.
                    if(comment.ActiveDate.HasValue)
                        if(comment.ActiveDate.CompareTo(asOfDate) <= 0)
                        {
                            if(comment.InactiveDate.HasValue)
                            {
                                if(!comment.InactiveDate.HasValue) continue;

                                if((comment.InactiveDate.CompareTo(asOfDate) <= 0)) continue;
                            }

                            // The first qualifying comment in the list's own order is written. No
                            // date sort is done here, so "most recent" depends on how commentList
                            // arrives.
                            FormatRtfString(comment.Comment, "HistoryComment",
                                    (comment).PatientHistoryCommentUid.ToString());
                            // Only one HistoryComment element is ever written per call.
                            break;
                        }
                }

                // if there was a visit specified; get everything for the visit
                if(visitCompletedDate != null)
                {
                    // Unlike the loop above, comments with no active date are kept here, along
                    // with all those active on or before asOfDate, whatever their inactive date.
                    List<PatientHistoryComment> comments = commentList.Where(x => !x.ActiveDate.HasValue || (x.ActiveDate.CompareTo(asOfDate) <= 0)).ToList();
                    if(comments.Count >= 1)
                    {
                        // An ascending sort by LastModifiedDate puts the latest edit last, and
                        // that entry becomes the "Final Comment".
                        comments.Sort((x, y) => x.LastModifiedDate.CompareTo(y.LastModifiedDate));
                        PatientHistoryComment addendum_note = comments.Last();
                        // Nothing is written unless the latest edit is on or after the visit's
                        // completion date; that edit is what makes this an addendum.
                        if (addendum_note.LastModifiedDate >= visitCompletedDate)
                        {
                            int iteration = comments.Count;
                            if (iteration > 1)
                            {
                                // When the last two share a modified time, the one with no
                                // inactive date is moved to the end so that it becomes the final
                                // comment. For example, if A is inactive and B is active, both at
                                // 10:00, the order A,B stays; the order B,A is swapped to A,B.
                                if (addendum_note.LastModifiedDate == comments[iteration - 2].LastModifiedDate && NeoDate.IsNullOrEmpty(comments[iteration - 2].InactiveDate) && !NeoDate.IsNullOrEmpty(addendum_note.InactiveDate))
                                    comments.Reverse(iteration - 2, 2);
                            }
                            // The attributes mark the child RtfText elements as encoded RTF in a
                            // list.
                            writer.WriteStartElement(Prefix + FieldNames.HistoryCommentAddendumNotes.ToString());
                            List<string> attValuePair = new List<string>();
                            attValuePair.Clear();
                            writer.WriteAttributeString("Encoded", "true");
                            writer.WriteAttributeString("Format", "rtf");
                            writer.WriteAttributeString("Type", "rtftextlist");

                            string previous_addendum = "";
                            // The caption moves to "Intermediate Comment" only after
                            // FormatRtfString reports success, so the first written entry is
                            // always labelled "Initial Comment".
                            string caption = "Initial Comment";

                            // The iteration variable counts down so the last list entry takes the
                            // else branch. With 3 comments, the first two go through the caption
                            // path and the third is written as "Final Comment".
                            foreach(PatientHistoryComment pending_comment in comments)
                            {
                                string val = pending_comment.Comment;
                                string tag = pending_comment.PatientHistoryCommentUid.ToString();
                                if(iteration > 1)
                                {
                                    // Consecutive entries with identical text are written once.
                                    // The final entry is always written, even if it repeats the
                                    // previous text.
                                    if (val != previous_addendum)
                                    {
                                        bool ret = false;
                                        ret = FormatRtfString(val, "RtfText", tag, Guid.Empty, DateTime.MinValue, false, caption);
                                        if (ret)
                                            caption = "Intermediate Comment";
                                        previous_addendum = val;
                                    }
                                    iteration--;
                                }
                                else
                                {
                                    // Only the final comment carries the author uid and modified
                                    // date; the earlier entries pass Guid.Empty and
                                    // DateTime.MinValue.
                                    System.Guid guid = pending_comment.LastModifiedByUid;
                                    DateTime modifiedDate = pending_comment.LastModifiedDate;
                                    FormatRtfString(val, "RtfText",
                                        tag, guid, modifiedDate,false,"Final Comment");
                                }
                            }
                            writer.WriteEndElement(); // "HistoryCommentAddendumNotes"
                        }
                    }
                }
            }

            useEncoding = false;
        }

        /// <summary>
        /// Writes one Table for the given history group, with a header per visible question and a
        /// row per visible PatientHistory record. The table is written only if at least one record
        /// passes the filters.
        /// </summary>
        void GatherHistoryTable(IEntityObjectList<PatientHistory> patientHistoryList, System.Guid historyGroupUid)
        {
            // write out the table here
            if((patientHistoryList == null) || (patientHistoryList.Count < 1)) return;

            List<string> attValuePair       = new List<string>();
            bool firstOne                   = true;
            IEntityObjectList<ListQuestion> questionList = null;
            StringBuilder sbAnswer          = new StringBuilder();

            foreach (PatientHistory objHistory in patientHistoryList)
            {
                if (objHistory.HistoryGroupUid.Equals(historyGroupUid))
                {
                    // Records from private visits are included only when
                    // rpnOptions.ShowPrivateVisits is set; records with no visit always pass this
                    // check.
                    if ((objHistory.Visit == null) ||
                        (objHistory.Visit.VisitTypeUid != SystemGuid.VisitType_Private) ||
                        (rpnOptions.ShowPrivateVisits))
                    {
                        if (!IsRestrictedPatientHistoryUid(objHistory.PatientHistoryUid))
                        {

                            // The first passing record opens the table, takes its LastModifiedDate
                            // as ChangeDate and loads the question list that every later row
                            // reuses.
                            if (firstOne)
                            {
                                firstOne = false;
                                writer.WriteStartElement("Table");
                                FormatDateTimeAttributeString("ChangeDate",
                                    objHistory.LastModifiedDate);

                                ListQuestionFactory fQuestion = new ListQuestionFactory(objectContext);
                                // Only active questions of this group are fetched, and they are
                                // put in DisplayOrder so that header and row columns line up.
                                questionList = fQuestion.Find("HistoryGroupUid = {0} and Inactive = {1}",
                                    new object[] { historyGroupUid, 0 });
                                questionList.Sort("DisplayOrder", SortDirection.Ascending);

                                // The list alternates header text and integer width: [header0,
                                // width0, header1, width1, ...]. The loop below reads it in steps
                                // of 2.
                                System.Collections.ArrayList hdrColWidth = new System.Collections.ArrayList();
                                int totalWidth = 0;
                                foreach (ListQuestion question in questionList)
                                {
                                    if (SkipHistoryQuestion(historyGroupUid, question.QuestionUid))
                                    {
                                        continue;
                                    }
                                    hdrColWidth.Add(question.Header);

                                    // A question with a null Colwidth counts as width 4.
                                    int colWidth = question.IsDBNullValue("Colwidth") ? 4 : question.Colwidth;
                                    hdrColWidth.Add(colWidth);
                                    totalWidth += colWidth;
                                }
                                // Whether the table gets the extra "Notice" column is decided by
                                // the first passing record's visit only.
                                if ((objHistory.Visit != null) &&
                                    (objHistory.Visit.VisitTypeUid == SystemGuid.VisitType_Private))
                                {
                                    hdrColWidth.Add("Notice");

                                    int colWidth = 10;
                                    hdrColWidth.Add(colWidth);
                                    totalWidth += colWidth;
                                }


                                {
                                    for (int cols = 0; cols < hdrColWidth.Count; cols += 2)
                                    {
                                        attValuePair.Clear();
                                        attValuePair.Add(_fieldName);
                                        attValuePair.Add((string)hdrColWidth[cols]);
                                        // Each width becomes an integer percentage of the total.
                                        // For widths 4, 4 and 2 the total is 10, so the headers
                                        // get 40, 40 and 20. If the list is empty, the loop never
                                        // runs.
                                        int colWidth = ((int)hdrColWidth[cols + 1] * 100 / totalWidth);

                                        attValuePair.Add("Width");
                                        attValuePair.Add(colWidth.ToString());

                                        FormatElementNoPrefix(FieldNames.Header.ToString(), "", attValuePair);
                                    }

                                }
                            }

                            // Row columns are produced by the same question loop and the same skip
                            // test as the headers, so both keep the same order and count.
                            writer.WriteStartElement(FieldNames.Row.ToString());

                            foreach (ListQuestion question in questionList)
                            {
                                if (SkipHistoryQuestion(historyGroupUid, question.QuestionUid))
                                {
                                    continue;
                                }

                                // Several detail records can answer one question, so all of them
                                // are gathered for this column.
                                IEntityObjectList<PatientHistoryDetail> answerList =
                                    objHistory.PatientHistoryDetailPatientHistory.Find("QuestionUid", new object[] { question.QuestionUid });

                                sbAnswer.Length = 0;
                                if ((answerList != null) && (answerList.Count > 0))
                                {
                                    foreach (PatientHistoryDetail answer in answerList)
                                    {
                                        if (answer.AnswerName != null)
                                        {
                                            // Trimmed answers are joined with "; ". A separator is
                                            // added only between two non-empty values, so "a", ""
                                            // and "b" give "a; b".
                                            string value = answer.AnswerName.Trim();
                                            if (sbAnswer.Length > 0 && value.Length > 0)
                                                sbAnswer.Append("; ");
                                            sbAnswer.Append(value);
                                        }
                                    }

                                    if (sbAnswer.Length > 0)
                                    {
                                        FormatElementNoPrefix(FieldNames.Column.ToString(), sbAnswer.ToString());
                                    }
                                    else
                                    {
                                        // A single space rather than an empty string is written,
                                        // so the column always holds content.
                                        FormatElementNoPrefix(FieldNames.Column.ToString(), " ");  // empty
                                    }
                                }
                                else
                                {
                                    FormatElementNoPrefix(FieldNames.Column.ToString(), " ");  // empty
                                }
                            }

                            if ((objHistory.Visit != null) &&
                                (objHistory.Visit.VisitTypeUid == SystemGuid.VisitType_Private))
                            {
                                // Rows from private visits get one more column holding
                                // privateBanner.
                                FormatElementNoPrefix(FieldNames.Column.ToString(), privateBanner);
                            }

                            writer.WriteEndElement(); // "ROW"
                        }
                    }
                }
            }

            // The Table is closed only if a record opened it.
            if (!firstOne) writer.WriteEndElement(); // TABLE
        }

        /// <summary>
        /// Ignores questionUid. Every question of the immunization history group is skipped, and
        /// none of any other group.
        /// </summary>
        bool SkipHistoryQuestion(Guid historyGroupUid, Guid questionUid)
        {
            return 
                (historyGroupUid == SystemGuid.HistoryGroupImmunizationHistory);
        }

        // replaces the old ImprovedPatientProblemHistory
        void FormatPatientProblems()
        {
            ArrayList activeProblems = new ArrayList();
            ArrayList activeProblemsBeforeVisit = new ArrayList();
            ArrayList problemHistory = new ArrayList();
            ArrayList problemHistoryBeforeVisit = new ArrayList();
            StringBuilder problemString = new StringBuilder();

            List<string[]> problems = new List<string[]>();
            List<string[]> prior = new List<string[]>();
            List<string[]> active = new List<string[]>();
            List<string[]> activeBeforeVisit = new List<string[]>();

            foreach(PatientProblemDiagnosisHistory ppdh in problemList)
            {
                // Only entries flagged as patient problems and not marked for deletion are used.
                if ((ppdh.IsPatientProblem) && !ppdh.IsDelete)
                {
                    // Row layout is 0 name, 1 blank (shown under the "Disease" header), 2 onset, 3
                    // resolved, 4 notes, 5 status. A single space stands for "no value".
                    string[] row = new string[6];
                    problemString.Length = 0;
                    problemString.Append(ppdh.Name);
                    row[0] = ppdh.Name;

                    row[1] = " ";
                    if ((ppdh.OnsetTimeFrame != null) && (!String.IsNullOrEmpty(ppdh.OnsetTimeFrame.Answer)))
                    {
                        problemString.Append(" Onset: " + ppdh.OnsetTimeFrame.Answer);
                        row[2] = ppdh.OnsetTimeFrame.Answer;
                    }
                    else
                    {
                        row[2] = " ";
                    }
                    if ((ppdh.ResolvedTimeFrame != null) && (!String.IsNullOrEmpty(ppdh.ResolvedTimeFrame.Answer)))
                    {
                        problemString.Append(" Resolved: " + ppdh.ResolvedTimeFrame.Answer);
                        row[3] = ppdh.ResolvedTimeFrame.Answer;
                    }
                    else
                    {
                        row[3] = " ";
                    }
                    if (ppdh.Notes != null)
                    {
                        problemString.Append(" " + ppdh.Notes);
                        row[4] = ppdh.Notes;
                    }
                    else
                    {
                        row[4] = " ";
                    }
                    

                    // Before status is appended, the text is added to the before-visit active list
                    // when the problem started before asOfDate and is not yet inactive by then. An
                    // inactive date earlier than the active date also counts as not inactive.
                    if (withinVisit)
                        if (ppdh.ActiveDate.HasValue && (ppdh.ActiveDate < asOfDate))
                            if (!ppdh.InactiveDate.HasValue || (ppdh.InactiveDate < ppdh.ActiveDate)
                                                            || (ppdh.InactiveDate > asOfDate))
                                activeProblemsBeforeVisit.Add(problemString.ToString());

                    // The active text lists are filled before " Status:" is appended, so their
                    // entries carry no status. problemHistory below gets the status-suffixed text.
                    if ((ppdh.ProblemStatusUid != Guid.Empty) && (ppdh.ProblemStatus != null))
                    {
                        if(ppdh.ProblemStatus.ActiveStatus)
                            activeProblems.Add(problemString.ToString());

                        problemString.Append(" Status: " + ppdh.ProblemStatus.Name);
                        row[5] = ppdh.ProblemStatus.Name;
                    }
                    else
                    {
                        row[5] = " ";
                    }

                    // Every kept problem goes into the full history, both as text and as a table
                    // row.
                    problemHistory.Add(problemString.ToString());
                    problems.Add(row);

                    // The prior history takes every problem activated before asOfDate, whatever
                    // its inactive date.
                    if (withinVisit)
                        if (ppdh.ActiveDate.HasValue && (ppdh.ActiveDate < asOfDate))
                        {
                            problemHistoryBeforeVisit.Add(problemString.ToString());
                            prior.Add(row);
                        }

                    // update the active problems or active problems before visit
                    if ((ppdh.ProblemStatusUid != Guid.Empty) && (ppdh.ProblemStatus != null) && (ppdh.ProblemStatus.ActiveStatus))
                    {
                        // The same row array object is shared by the problems, prior, active and
                        // activeBeforeVisit lists. It is complete by this point, since row[5] is
                        // already set.
                        active.Add(row);
                    }
                    // For the before-visit table rows, a problem counts only with no inactive date
                    // or one after asOfDate. The inactive-before-active case accepted for the text
                    // list above is not applied here.
                    if (withinVisit)
                        if (ppdh.ActiveDate.HasValue && (ppdh.ActiveDate < asOfDate))
                            if (!ppdh.InactiveDate.HasValue || (ppdh.InactiveDate > asOfDate))
                            {
                                activeBeforeVisit.Add(row);
                            }

                }
            }

            // Create the Table with all the problems
            if(problemHistory.Count > 0)
            {
                // Each section writes the flat text list and then the six-column table inside one
                // prefixed element.
                writer.WriteStartElement(Prefix + FieldNames.ProblemHistory.ToString());
                FormatElementList(problemHistory);
                FormatProblemTable(problems);
                writer.WriteEndElement();
            }

            // Create the Table with the active problems
            if(activeProblems.Count > 0)
            {
                writer.WriteStartElement(Prefix + FieldNames.ActiveProblems.ToString());
                FormatElementList(activeProblems);
                FormatProblemTable(active);
                writer.WriteEndElement();
                // The before-visit active section is written only inside this branch, so it
                // appears only when at least one problem has an active status.
                if (withinVisit)
                    if (activeProblemsBeforeVisit.Count > 0)
                    {
                        writer.WriteStartElement(Prefix + FieldNames.ActiveProblemsBeforeVisit.ToString());
                        FormatElementList(activeProblemsBeforeVisit);
                        FormatProblemTable(activeBeforeVisit);
                        writer.WriteEndElement();
                    }
            }

            // Create the Table with the problem history before the visit
            if (withinVisit)
                if (problemHistoryBeforeVisit.Count > 0)
                {
                    // The before-visit history section depends only on withinVisit and its own
                    // list, not on the active sections.
                    writer.WriteStartElement(Prefix + FieldNames.ProblemHistoryBeforeVisit.ToString());
                    FormatElementList(problemHistoryBeforeVisit);
                    FormatProblemTable(prior);
                    writer.WriteEndElement();
                }
        }

        /// <summary>
        /// Writes a six-column Table, with every header at width 15, and one Row per array. Each
        /// element of the array becomes one Column in order. An empty list writes nothing.
        /// </summary>
        void FormatProblemTable(List<string[]> rows)
        {
            if(rows.Count > 0)
            {
                // create the table
                writer.WriteStartElement("Table");

                // The pair list is cleared and refilled for each header: field name, header text,
                // "Width", "15".
                List<string> attributePair = new List<string>();

                attributePair.Add(_fieldName);
                attributePair.Add("Problem");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);
                
                attributePair.Clear();
                attributePair.Add(_fieldName);
                attributePair.Add("Disease");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);

                attributePair.Clear();
                attributePair.Add(_fieldName);
                attributePair.Add("Onset");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);

                attributePair.Clear();
                attributePair.Add(_fieldName);
                attributePair.Add("Resolved");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);

                attributePair.Clear();
                attributePair.Add(_fieldName);
                attributePair.Add("Notes");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);

                attributePair.Clear();
                attributePair.Add(_fieldName);
                attributePair.Add("Status");
                attributePair.Add("Width");
                attributePair.Add("15");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);
                attributePair.Clear();

                // The column count per row comes from the array length. Rows built in
                // FormatPatientProblems always have 6, matching the six headers.
                foreach(string[] row in rows)
                {
                    writer.WriteStartElement(FieldNames.Row.ToString());
                    foreach(string s in row)
                    {
                        FormatElementNoPrefix(FieldNames.Column.ToString(), s);
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Writes a HealthMaintenanceRules collection holding every patient rule whose due date is
        /// today or earlier. The element is opened only when the first such rule is found.
        /// </summary>
        void GetHealthMaintenanceInfo()
        {
            if (!NeedsHealthMaintenanceInfo())
            {
                return;
            }

            List<string> attValuePair = new List<string>();
            bool firstOne = true;

            if (hmRules.Count > 0)
            {
                // Rules are sorted latest due date first, so the collection lists the most
                // recently due rules first.
                hmRules.Sort("DueDate", SortDirection.Descending);

                // This will send all the HM  Messages that are not of type never on the form
                foreach (PatientHMRule patientHMRule in hmRules)
                {

                    // A rule with a null due date is left out entirely.
                    if (!patientHMRule.IsDBNullValue("DueDate")) // Non overridden....blank due date
                    {
                        if (patientHMRule.DueDate.CompareTo((NeoDate)DateTime.Today) <= 0)
                        {
                            // The outer element and its ChangeDate of today are written once, just
                            // before the first matching rule.
                            if (firstOne)
                            {
                                writer.WriteStartElement(Prefix + FieldNames.HealthMaintenanceRules.ToString());

                                writer.WriteAttributeString("ChangeDate", System.DateTime.Today.ToShortDateString());

                                writer.WriteAttributeString("Type", "Collection");

                                firstOne = false;
                            }

                            attValuePair.Clear();
                            attValuePair.Add(_fieldName);
                            attValuePair.Add(patientHMRule.HMRule.Name);

                            attValuePair.Add("DueDate");
                            // A due date of 1900-01-01 marks a rule with no established last
                            // performance date, and it gets explanatory text instead of a date.
                            if (patientHMRule.IsDBNullValue("DueDate") ||
                                (patientHMRule.DueDate.DateTime.Date == new DateTime(1900, 1, 1).Date)) // was blank but overridden
                            {
                                attValuePair.Add("Possibly due/overdue--no last performance date established");
                            }
                            else if (patientHMRule.DueDate.CompareTo((NeoDate)DateTime.Now) < 0)
                            {
                                // Any due date earlier than the current time reads as past due. A
                                // rule due today at midnight therefore shows as "Past Due Since"
                                // today.
                                attValuePair.Add("Past Due Since: " + patientHMRule.DueDate.ToShortDateString());
                            }
                            else
                            {
                                attValuePair.Add(patientHMRule.DueDate.ToShortDateString());
                            }

                            // Each rule becomes one HealthMaintenanceRule element. Its attributes
                            // are the rule name and the DueDate text chosen above.
                            FormatElement(FieldNames.HealthMaintenanceRule.ToString(), "", attValuePair);
                        }
                    }

                }

                if (!firstOne) writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds one string array per observation order, holding the formatted vital values at
        /// fixed offsets. It then writes the arrays twice: once with the first FormatValue flag on
        /// (VitalsFlowMetric) and once with it off (VitalsFlow).
        /// </summary>
        void GetVitalsInfo()
        {
            if (!NeedsVitalsInfo()) return;
            if ((ooVitals == null) || (ooVitals.Count < 1)) return;

            // sort by ExtractDateTime 
            ooVitals.Sort("ExtractDateTime", SortDirection.Descending);
            // InitializeWorkareas is called after the sort and before offsets is read below.
            InitializeWorkareas();

            ArrayList valueRows  = new ArrayList();
            ArrayList flowRows   = new ArrayList();
            bool notFound        = false;
            bool extendedObs     = false;

            // With no limit, every order is examined. The MaxRows cap applies only when
            // WithinVisit is Guid.Empty.
            int colCount         = Int32.MaxValue;
            if ((custObsDefaultSetting != null) && (custObsDefaultSetting.MaxRows > 0))
            {
                if(WithinVisit.Equals(Guid.Empty))
                    colCount = custObsDefaultSetting.MaxRows;
            }

            foreach(ObservationOrder order in ooVitals)
            {
                // The decrement happens before the test, so MaxRows orders are examined. With
                // MaxRows 3 the count goes 2, 1, 0 and the 4th order reaches -1 and stops the
                // loop. Orders that yield no vitals still use up the count.
                if (--colCount == -1) break;

                // Both arrays are sized from offsets, and index 0 is kept for the date label set
                // below.
                string[] vitalRow = new string[offsets.Count];
                string[] flowMetricRow = new string[offsets.Count];
                bool found = false;
                Guid requestedBy = Guid.Empty;

                foreach(ObservationValue ov in order.ObservationValueObservationOrder)
                {
                    if (ov.IsVitals && !order.IsDelete)
                    {
                        int offset = -1;

                        // Observation items with no entry in offsets are dropped silently.
                        if (offsets.ContainsKey(ov.ObservationItemUid))
                        {
                            offset = offsets[ov.ObservationItemUid];
                        }

                        // if it wasn't found, then don't fill any rows with this

                        if (offset != -1)
                        {
                            // The metric-flagged value goes into the array that ends up in
                            // valueRows, which is written as VitalsFlowMetric. The other value
                            // goes into flowRows, written as VitalsFlow.
                            flowMetricRow[offset] = ObservationFormatter.FormatValue(ov, true, true, true);
                            vitalRow[offset] = ObservationFormatter.FormatValue(ov, false, true, true);
                            found = true;

                            // The label names the person who entered the first mapped value with a
                            // non-empty EnteredByUid.
                            if (requestedBy == Guid.Empty && ov.EnteredByUid != Guid.Empty)
                                requestedBy = ov.EnteredByUid;
                        }
                    }
                }

                if (found)
                {
                    // set up the first element for each one
                    string date = order.ExtractDateTime.ToString(dateFormatNumbersTime);
                    string requestedByString = "";
                    if (requestedBy != Guid.Empty)
                    {
                        Person person = new PersonFactory(objectContext).FindObject(requestedBy);
                        if (person != null)
                            requestedByString = " By: " + person.FullNameFormal;
                    }

                    // The same date-and-author label heads both arrays, so the two tables get
                    // identical column headers.
                    flowMetricRow[0] = date + requestedByString;
                    valueRows.Add(flowMetricRow);

                    vitalRow[0] = date + requestedByString;
                    flowRows.Add(vitalRow);
                }
            }

            // Both flags are still false here, so the extended setting and the "Unexpected data
            // format" row are never used by this caller.
            if (valueRows.Count > 0)
                FormatVitalsTable(valueRows, FieldNames.VitalsFlowMetric.ToString(), extendedObs, notFound);

            if (flowRows.Count > 0)
                FormatVitalsTable(flowRows, FieldNames.VitalsFlow.ToString(), extendedObs, notFound);
        }

        /// <summary>
        /// Writes the rows transposed: each array becomes a column headed by its index-0 label, and
        /// each vital title from index 1 onward becomes a Row. Each array must hold at least
        /// titles.Length entries.
        /// </summary>
        void FormatVitalsTable(ArrayList rows, string name, bool useExtended, bool notFound)
        {
            writer.WriteStartElement(Prefix + name);
            writer.WriteStartElement("Table");

            List<string> attributePair = new List<string>();
            attributePair.Add(_fieldName);
            // The corner header is titles[0], and it and every order header are given width 30.
            attributePair.Add(titles[0]);
            attributePair.Add("Width");
            attributePair.Add("30");
            FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);

            for (int i = 0; i < rows.Count; i++)
            {
                attributePair.Clear();
                string[] vitalRow = (string[])rows[i];
                attributePair.Add(_fieldName);
                attributePair.Add(vitalRow[0]);
                attributePair.Add("Width");
                attributePair.Add("30");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", attributePair);
            }

            // Create a row for each of the vital items
            for (int vital = 1; vital < titles.Length; vital++)
            {
                // One Row per vital title. The title is written as the first Column only while
                // handling the first array, followed by one value Column per array.
                writer.WriteStartElement("Row");

                for (int row = 0; row < rows.Count; row++)
                {
                    string[] currentRow = (string[])rows[row];

                    // print the vital title in the first column
                    if (row == 0) FormatElementNoPrefix("Column", titles[vital]);

                    // Missing or empty values are written as a single space, which keeps the
                    // columns aligned.
                    if ((currentRow[vital] != null) && (currentRow[vital].Length > 0))
                    {
                        FormatElementNoPrefix("Column", currentRow[vital]);
                    }
                    else
                    {
                        FormatElementNoPrefix("Column", " ");
                    }
                }

                writer.WriteEndElement(); // Row
            }

            // When requested, an extra single-column row reports unexpected data before the table
            // is closed.
            if(notFound)
            {
                writer.WriteStartElement("Row");
                FormatElementNoPrefix("Column", "Unexpected data format");
                writer.WriteEndElement();
            }

            writer.WriteEndElement(); // Table
            writer.WriteEndElement(); // Vitals
        }
    }
}
