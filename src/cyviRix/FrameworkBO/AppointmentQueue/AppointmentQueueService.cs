using AppService.Core.Models.AppointmentQueue;
using AppService.Frameworks.Core.Mappers;
using AppService.Frameworks.Validation;
using cyviRix.FrameworkBO.Interfaces.AppointmentQueue;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using AppService.Core.Models;
using AppService.Core.Models.Appointments;
using AppService.Core;
using System;

namespace cyviRix.FrameworkBO.AppointmentQueue
{
    /// <summary>
    /// Appointment Queue service class.
    /// </summary>
    public class AppointmentQueueService : IAppointmentQueueService
    {
        #region Fields
        private readonly IAutoTypeMapper<AppointmentQueueDetail, AppointmentQueueDetailDto> _appointmentQueueDetailMapper;
        private readonly IAutoTypeMapper<Prm.BusinessObject.VisitNoteSummary, VisitNoteSummaryDto> _appointmentQueueDetail_VisitNoteSummaryMapper;
        /// <summary>
        /// The sproc's two sort-direction flags are filled from this constant, so changing it for
        /// eligibility logic also flips the secondary sort order and the single-appointment sort
        /// order.
        /// </summary>
        private const int ActiveCoverage = 1;
        #endregion

        #region  Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AppointmentQueueService"/> class.
        /// </summary>
        /// <param name="appointmentQueueDetailMapper"> </param>
        /// <param name="appointmentQueueDetail_VisitNoteSummaryMapper"></param>
        public AppointmentQueueService(IAutoTypeMapper<AppointmentQueueDetail, AppointmentQueueDetailDto> appointmentQueueDetailMapper
                                     , IAutoTypeMapper<cyviRix.Prm.BusinessObject.VisitNoteSummary, VisitNoteSummaryDto> appointmentQueueDetail_VisitNoteSummaryMapper)
        {
            _appointmentQueueDetailMapper = appointmentQueueDetailMapper;
            _appointmentQueueDetail_VisitNoteSummaryMapper = appointmentQueueDetail_VisitNoteSummaryMapper;
        }
        #endregion

        /// <summary>
        /// The sproc is sent resultLimit as its limit, but MapFromBoToDto treats a list longer than
        /// resultLimit as proof of more rows, so the sproc is expected to return up to resultLimit
        /// + 1 rows.
        /// </summary>
        public CommandResult<AppointmentQueueDetailListDto> GetAppointments(ObjectContext context, AppointmentQueueRequestDto request, int resultLimit)
        {
            var queryParameters = BuildParameters(request, resultLimit);
            var resultList = FetchSortedAppointments(context, queryParameters);
            var results = MapFromBoToDto(context, resultList, resultLimit);

            // Summaries are matched against the mapped DTO ids, so this must run after
            // MapFromBoToDto, and eligibility notes are built from the DTO fields, so they come
            // last as well.
            AttachVisitNoteSummarys(context, results);
            GenerateEligibilityNotes(results);

            return results;
        }

        public CommandResult<AppointmentQueueDetailDto> GetAppointment(ObjectContext context, VisitAppointmentChangedDto request)
        {
            // Returns a successful null result rather than a failure when no single row comes
            // back, so callers must check the value, not only the success flag.
            var aqd = FetchSingleAppointmentQueueDetail(context, request.AppointmentId);
            if (aqd == null)
            {
                return CommandResult.Success<AppointmentQueueDetailDto>(null);
            }

            var result = _appointmentQueueDetailMapper.Map(aqd);
            AttachVisitNoteSummary(context, result);

            return result;
        }

        /// <summary>
        /// Attaches the visit note summaries to each appointment's details.
        /// </summary>
        /// <param name="context">The current sesssion's object context.</param>
        /// <param name="results">The result set containing appointment queue details.</param>
        private void AttachVisitNoteSummarys(ObjectContext context, AppointmentQueueDetailListDto results)
        {
            var fac = new VisitNoteSummaryFactory(context);
            var fs = new FetchSpecification(typeof(Prm.BusinessObject.VisitNoteSummary));

            // Only objects already loaded in this context are searched; summaries that were never
            // brought into the context are never attached.
            var all = context.GetLocalObjects<Prm.BusinessObject.VisitNoteSummary>(fs);

            foreach (var detail in results.Details)
            {
                // This query is deferred, so Count() and the loop below each re-enumerate it; with
                // N details and M local summaries the whole method does about 3 × N × M
                // comparisons.
                var notes = all.Where(note => note.AppointmentUid == detail.AppointmentId);
                // Details with no matching summaries keep whatever VisitNoteSummaries the mapper
                // gave them, rather than getting an empty list.
                if (notes.Count() > 0)
                {
                    var notesList = new List<VisitNoteSummaryDto>(notes.Count());
                    detail.VisitNoteSummaries = notesList;

                    foreach (var note in notes)
                    {
                        notesList.Add(_appointmentQueueDetail_VisitNoteSummaryMapper.Map(note));
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the visit note summaries to this appointment's details.
        /// </summary>
        /// <param name="context">The current sesssion's object context.</param>
        /// <param name="result">The result set containing the appointment's details.</param>
        private void AttachVisitNoteSummary(ObjectContext context, AppointmentQueueDetailDto result)
        {
            var fac = new VisitNoteSummaryFactory(context);
            var fs = new FetchSpecification(typeof(Prm.BusinessObject.VisitNoteSummary));

            // Same local-only lookup as the list version: only summaries already held by this
            // context can match.
            var all = context.GetLocalObjects<Prm.BusinessObject.VisitNoteSummary>(fs);

            var notes = all.Where(note => note.AppointmentUid == result.AppointmentId);
            if (notes.Count() > 0)
            {
                var notesList = new List<VisitNoteSummaryDto>(notes.Count());
                result.VisitNoteSummaries = notesList;

                foreach (var note in notes)
                {
                    notesList.Add(_appointmentQueueDetail_VisitNoteSummaryMapper.Map(note));
                }
            }
        }

        /// <summary>
        /// Empty filter strings and a 1900–2900 date window leave the appointment id as the only
        /// effective filter, and the limit of 1 asks for just that row.
        /// </summary>
        private object[] BuildParametersForSingleAppointmentQueueDetail(Guid appointmentUid)
        {
            // Parameters to be sent to the stored procedure.
            var queryParameters = new object[]
                                      {
                                          "@AppointmentUids", appointmentUid.ToString(),
                                          "@CalendarUids", "",
                                          "@AppointmentStatusUids", "",
                                          "@RoomUids", "",
                                          "@StartDate", new DateTime(1900, 1, 1).Date,
                                          "@EndDate", new DateTime(2900, 1, 1).Date,
                                          "@IsSortAscending", ActiveCoverage,
                                          "@IsSecondarySortAscending", ActiveCoverage,
                                          "@SortType", "Appointment Time",
                                          "@Limit", 1
                                      };
            return queryParameters;
        }

        private object[] BuildParameters(AppointmentQueueRequestDto request, int resultLimit)
        {
            // Parameters to be sent to the stored procedure.
            var queryParameters = new object[]
                                      {
                                          "@AppointmentUids", "", // Return all appointment details regardless of AppointmentUid.
                                          "@CalendarUids", request.CalendarIds != null ? string.Join(";", request.CalendarIds) : "", // Return all appointment details only for the given CalendarUid(s). Multiple CalendarUids can be given, seperated by ';'.
                                          "@AppointmentStatusUids", request.AppointmentStatusIds != null ? string.Join(";", request.AppointmentStatusIds) : "", // Return all appointment details only for the given AppointmentStatusUid(s). Multiple AppointmentStatusUids can be given, seperated by ';'.
                                          "@RoomUids", request.RoomIds != null ? string.Join(";", request.RoomIds) : "", // Return all appointment details only for the given RoomUid(s). Multiple RoomUids can be given, seperated by ';'.
                                          "@StartDate", request.StartDate == null ? null : request.StartDate?.Date,
                                          "@EndDate", request.EndDate == null ? null : request.EndDate?.Date,
                                          "@IsSortAscending", request.IsSortAscending,
                                          "@IsSecondarySortAscending", ActiveCoverage,
                                          "@SortType", request.SortType,
                                          "@Limit", resultLimit
                                      };
            return queryParameters;
        }

        public List<AppointmentQueueDetail> FetchSortedAppointments(ObjectContext context, object[] parameters)
        {
            var factory = new AppointmentQueueDetailFactory(context);
            // Rows come back in the order the sproc sorts them; the truncation in MapFromBoToDto
            // depends on that order being kept.
            IEntityObjectList<AppointmentQueueDetail> bos = factory.FetchEntityList("GetAppointmentQueueDetails", parameters);

            var list = new List<AppointmentQueueDetail>(bos.Count);

            foreach (AppointmentQueueDetail bo in bos)
            {
                var myBo = bo;

                // Null entries from the factory list are skipped, so the returned count can be
                // lower than bos.Count.
                if (myBo != null)
                {
                    list.Add(myBo);
                }
            }
            return list;
        }

        private AppointmentQueueDetail FetchSingleAppointmentQueueDetail(ObjectContext context, Guid appointmentUid)
        {
            var parms = BuildParametersForSingleAppointmentQueueDetail(appointmentUid);
            var list = FetchSortedAppointments(context, parms);
            // Anything but exactly one row, including two or more, is treated as not found.
            if (list.Count == 1)
            {
                return list.First();
            }
            return null;
        }

        /// <summary>
        /// Iterates through a list of Appointment Queue entities and maps them to the Appointment Queue Data Model.
        /// </summary>
        /// <param name="context">The current sesssion's object context.</param>
        /// <param name="list">The list of Appointment Queue entities to be transformed.</param>
        /// <param name="resultLimit">The stated limit of records to be returned in the current app session.</param>
        /// <returns>AppointmentQueueDetailListDto</returns>
        private AppointmentQueueDetailListDto MapFromBoToDto(ObjectContext context, List<AppointmentQueueDetail> list, int resultLimit)
        {
            var result = new AppointmentQueueDetailListDto();
            // Example: with resultLimit 50 and 51 rows fetched, the flag is true and row index 50
            // (the 51st) is dropped. Only one row is removed, so a list of 52 or more would keep
            // extras.
            result.MoreAppointmentsAvailable = list.Count > resultLimit;
            if (result.MoreAppointmentsAvailable)
            {
                list.RemoveAt(resultLimit);
            }
            var details = new List<AppointmentQueueDetailDto>(list.Count);
            result.Details = details;

            foreach (var item in list)
            {
                details.Add(_appointmentQueueDetailMapper.Map(item));
            }
            return result;
        }

        /// <summary>
        /// Updates the Appointment Status field of an appointment.
        /// </summary>
        /// <param name="objectContext">The unit of work context.</param>
        /// <param name="updateDto">The update request.</param>
        /// <returns>The updated appointment queue detail.</returns>
        public CommandResult<AppointmentQueueDetailDto> UpdateAppointmentStatus(ObjectContext objectContext, AppointmentStatusUpdateRequest updateDto)
        {
            // The appointment is looked up before the status, so if both ids are invalid only the
            // appointment error is reported.
            var appt = new AppointmentFactory(objectContext).FindObject(updateDto.appointmentId);
            if (appt == null)
            {
                return CommandResult.Failure<AppointmentQueueDetailDto>("Invalid AppointmentId.");
            }

            var status = new ListAppointmentStatusFactory(objectContext).FindObject(updateDto.appointmentStatusId);
            if (status == null)
            {
                return CommandResult.Failure<AppointmentQueueDetailDto>("Invalid AppointmentStatusId.");
            }

            appt.AppointmentStatus = status;

            // An empty user id or DateTime.MinValue means the field was not supplied, and the
            // stored value is left unchanged.
            if (updateDto.lastModifiedByUid != Guid.Empty) appt.LastModifiedByUid = updateDto.lastModifiedByUid;
            if (updateDto.lastModifiedDate > DateTime.MinValue) appt.LastModifiedDate = updateDto.lastModifiedDate;

            // The save has to finish before the reread, because the queue detail comes from the
            // sproc and reads stored data, not the in-memory change.
            objectContext.SaveChanges(true, 30);
            // Clearing the context drops cached objects so the reread returns fresh rows. After
            // this, appt must be used only for its id.
            objectContext.Clear();

            // If the reread finds no single row, aqd is null and is passed to the mapper while the
            // result still reports success.
            var aqd = FetchSingleAppointmentQueueDetail(objectContext, appt.AppointmentUid);

            return CommandResult.Success<AppointmentQueueDetailDto>(_appointmentQueueDetailMapper.Map(aqd));
        }

        /// <summary>
        /// Updates the RoomUid field of an appointment.
        /// </summary>
        /// <param name="objectContext">The unit of work context.</param>
        /// <param name="updateDto">The update request.</param>
        /// <returns>The updated appointment queue detail.</returns>
        public CommandResult<AppointmentQueueDetailDto> UpdateRoom(ObjectContext objectContext, AppointmentRoomUpdateRequest updateDto)
        {
            var appt = new AppointmentFactory(objectContext).FindObject(updateDto.appointmentId);
            if (appt == null)
            {
                return CommandResult.Failure<AppointmentQueueDetailDto>("Invalid AppointmentId.");
            }

            // An empty room id skips validation and clears the room assignment.
            if (updateDto.roomId != Guid.Empty)
            {
                // if roomid was given, but not found, fail
                var room = new ListRoomFactory(objectContext).FindObject(updateDto.roomId);
                if (room == null)
                {
                    return CommandResult.Failure<AppointmentQueueDetailDto>("Invalid RoomId.");
                }
            }
            appt.RoomUid = updateDto.roomId; // empty is a valid room id in this context

            if (updateDto.lastModifiedByUid != Guid.Empty) appt.LastModifiedByUid = updateDto.lastModifiedByUid;
            if (updateDto.lastModifiedDate > DateTime.MinValue) appt.LastModifiedDate = updateDto.lastModifiedDate;

            objectContext.SaveChanges(true, 30);
            objectContext.Clear();

            var aqd = FetchSingleAppointmentQueueDetail(objectContext, appt.AppointmentUid);

            return CommandResult.Success<AppointmentQueueDetailDto>(_appointmentQueueDetailMapper.Map(aqd));
        }

        public const string EligibilityNote_doesnotmatch = "does not match eligibility Subscriber ID";
        public const string EligibilityNote_preamble = "Eligibility Active Coverage";
        public const string EligibilityNote_indicatescontact = "Eligibility or benefit code indicates contact the following entity for other or additional benefit information.";

        private void GenerateEligibilityNotes(AppointmentQueueDetailListDto results)
        {
            // Assumes Details is set; MapFromBoToDto always sets it, so this runs only after that
            // step.
            if (results.Details.Count() > 0)
            {
                foreach (var detail in results.Details)
                {
                    detail.EligibilityNote = GenerateEligibilityNote(detail.EligibilityStatus, detail.PlanMemberID, detail.EligibilitySubscriberID, detail.OtherPayerTypeCode);
                }
            }
        }

        /// <summary>Provides the Standardized version of the string. Eventually could permit whitespace to be trimmed and allow for other logic to be bypassed to know that the string 
        /// has been standardized. this became a new method so that it could immediately provide some use without regard to all the subtle details that would need to be changed.</summary>
        /// <param name="source">Source value; Can be NULL, returns an empty string.</param>
        /// <returns>The conditioned source.</returns>
        private static string Standardized(string source)
        {
            // Null or whitespace becomes an empty string; any other value is upper-cased but not
            // trimmed, so " 12" will not match the switch cases.
            var symbol = string.IsNullOrWhiteSpace(source) ? string.Empty : source.ToUpper();
            // Reassigning the parameter has no effect on the caller; only the return value
            // matters.
            source = symbol; return symbol;
        }

        private static bool AreMismatched(string lh, string rh, bool excludeempties = true)
        {
            // With excludeempties, a blank on either side counts as a match. Without it, two
            // values that differ only by being blank count as a mismatch; a null argument would
            // throw, but Standardized never passes null here.
            return excludeempties ? !string.IsNullOrWhiteSpace(lh) && !string.IsNullOrWhiteSpace(rh) && lh.ToUpper() != rh.ToUpper()
                                  : lh.ToUpper() != rh.ToUpper();
        }

        public static string GenerateEligibilityNote(int? EligibilityStatus, string PlanMemberID, string EligibilitySubscriberID, string OtherPayerTypeCode)
        {
            // Notes are produced only when the status equals ActiveCoverage (1); null or any other
            // status yields no note.
            if (!EligibilityStatus.HasValue || EligibilityStatus != ActiveCoverage) { return null; }

            // the data fields should be used in a standardized fashion - no need to look over a single value across multiple calls, but still present good data
            PlanMemberID = Standardized(PlanMemberID);
            OtherPayerTypeCode = Standardized(OtherPayerTypeCode); // if this comes back blank - we annotate how to generically perform this too.
            EligibilitySubscriberID = Standardized(EligibilitySubscriberID); // may not exist.

            // eligibility letter to string
            // this contains all of the easy logic in-determinating if other flags are in effect
            bool exclude_hasnull = AreMismatched(PlanMemberID, EligibilitySubscriberID, true);  // we are outlining the most important mismatch -for which both values exist.
            // Example: PlanMemberID "A1" and subscriber "" give false for the check above but true
            // here.
            bool apply_whenempty = AreMismatched(PlanMemberID, EligibilitySubscriberID, false); // it should be used to diagnose all possibilities
            bool test = !string.IsNullOrWhiteSpace(OtherPayerTypeCode); // this shows the 2nd portion is not empty

            // No note is written unless both ids are present and differ, or an other-payer code is
            // present.
            if (!exclude_hasnull && !test) { return null; }

            // ready the reason-list
            var groupsbuilder = new StringBuilder();
            groupsbuilder.Append(EligibilityNote_preamble); // we know this will have an entry =ActiveCoverage. Otherwise return null.

            // first test
            if (exclude_hasnull)
            {
                groupsbuilder.Append(TwoLines).Append("Plan Member ID (").Append(PlanMemberID)
                    .Append(") does not match eligibility Subscriber ID (").Append(EligibilitySubscriberID).Append(").");
            }

            // second reason & test. there should be a mismatch here to report or in the first test
            if (test)
            {
                // This adds the mismatch line for the blank-id case only when a payer code is
                // present; a blank id alone never produces a note.
                if (!exclude_hasnull && apply_whenempty) // fill this in when the first test didn't find anything and the entity is NULL - for the report
                {
                    groupsbuilder.Append(TwoLines).Append("Plan Member ID (").Append(PlanMemberID)
                      .Append(") does not match eligibility Subscriber ID (").Append(EligibilitySubscriberID).Append(").");
                }

                groupsbuilder.Append(TwoLines).Append(EligibilityNote_indicatescontact).Append(OneLine);
                // Codes that are not listed still get the contact sentence and a line break, but
                // no description after them.
                switch (OtherPayerTypeCode)
                {
                    case "12": groupsbuilder.Append("12 Medicare Secondary Working Aged Beneficiary or Spouse with Employer Group Health Plan"); break;
                    case "13": groupsbuilder.Append("13 Medicare Secondary End-Stage Renal Disease Beneficiary in the Mandated Coordination Period with an Employer’s Group Health Plan"); break;
                    case "14": groupsbuilder.Append("14 Medicare Secondary, No-fault Insurance including Auto is Primary"); break;
                    case "15": groupsbuilder.Append("15 Medicare Secondary Worker’s Compensation"); break;
                    case "16": groupsbuilder.Append("16 Medicare Secondary Public Health Service (PHS)or Other Federal Agency"); break;
                    case "41": groupsbuilder.Append("41 Medicare Secondary Black Lung"); break;
                    case "42": groupsbuilder.Append("42 Medicare Secondary Veteran’s Administration"); break;
                    case "43": groupsbuilder.Append("43 Medicare Secondary Disabled Beneficiary Under Age 65 with Large Group Health Plan (LGHP)"); break;
                    case "47": groupsbuilder.Append("47 Medicare Secondary, Other Liability Insurance is Primary"); break;
                    case "AP": groupsbuilder.Append("AP Auto Insurance Policy"); break;
                    case "C1": groupsbuilder.Append("C1 Commercial"); break;
                    case "CO": groupsbuilder.Append("CO Consolidated Omnibus Budget Reconciliation Act (COBRA)"); break;
                    case "CP": groupsbuilder.Append("CP Medicare Conditionally Primary"); break;
                    case "D": groupsbuilder.Append("D Disability"); break;
                    case "DB": groupsbuilder.Append("DB Disability Benefits"); break;
                    case "EP": groupsbuilder.Append("EP Exclusive Provider Organization"); break;
                    case "FF": groupsbuilder.Append("FF Family or Friends"); break;
                    case "GP": groupsbuilder.Append("GP Group Policy"); break;
                    case "HM": groupsbuilder.Append("HM Health Maintenance Organization (HMO)"); break;
                    case "HN": groupsbuilder.Append("HN Health Maintenance Organization (HMO) - Medicare Risk"); break;
                    case "HS": groupsbuilder.Append("HS Special Low Income Medicare Beneficiary"); break;
                    case "IN": groupsbuilder.Append("IN Indemnity"); break;
                    case "IP": groupsbuilder.Append("IP Individual Policy"); break;
                    case "LC": groupsbuilder.Append("LC Long Term Care"); break;
                    case "LD": groupsbuilder.Append("LD Long Term Policy"); break;
                    case "LI": groupsbuilder.Append("LI Life Insurance"); break;
                    case "LT": groupsbuilder.Append("LT Litigation"); break;
                    case "MA": groupsbuilder.Append("MA Medicare Part A"); break;
                    case "MB": groupsbuilder.Append("MB Medicare Part B"); break;
                    case "MC": groupsbuilder.Append("MC Medicaid"); break;
                    case "MH": groupsbuilder.Append("MH Medigap Part A"); break;
                    case "MI": groupsbuilder.Append("MI Medigap Part B"); break;
                    case "MP": groupsbuilder.Append("MP Medicare Primary"); break;
                    case "OT": groupsbuilder.Append("OT Other"); break;
                    case "PE": groupsbuilder.Append("PE Property Insurance - Personal"); break;
                    case "PL": groupsbuilder.Append("PL Personal"); break;
                    case "PP": groupsbuilder.Append("PP Personal Payment (Cash - No Insurance)"); break;
                    case "PR": groupsbuilder.Append("PR Preferred Provider Organization (PPO)"); break;
                    case "PS": groupsbuilder.Append("PS Point of Service (POS)"); break;
                    case "QM": groupsbuilder.Append("QM Qualified Medicare Beneficiary"); break;
                    case "RP": groupsbuilder.Append("RP Property Insurance - Real"); break;
                    case "SP": groupsbuilder.Append("SP Supplemental Policy"); break;
                    case "TF": groupsbuilder.Append("TF Tax Equity Fiscal Responsibility Act (TEFRA)"); break;
                    case "WC": groupsbuilder.Append("WC Workers Compensation"); break;
                    case "WU": groupsbuilder.Append("WU Wrap Up Policy"); break;
                }
            }

            return groupsbuilder.ToString();
        }
        private static readonly string TwoLines = Environment.NewLine + Environment.NewLine;
        private static readonly string OneLine = Environment.NewLine;

    }
}
