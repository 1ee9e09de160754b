/*
 * Carries one row of an appointment queue. It holds the ids for appointment, account, calendar,
 * patient, room and site, plus check-in and discharge times, eligibility and collection data, and
 * the visit note summaries. Most ids and times are nullable, so a missing value stays null.
 * AppointmentId, AppointmentTime and CalendarId always hold a value. RoomType is the number that
 * RoomMapper.MapFromRoomType passes through unchanged.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.AppointmentQueue
{
    public class AppointmentQueueDetailDto
    {
        public Guid AppointmentId { get; set; }
        public Guid? AccountId { get; set; }
        public Guid? AppointmentStatusId { get; set; }
        public DateTime AppointmentTime { get; set; }
        public Guid CalendarId { get; set; }
        public DateTime? CheckInTime { get; set; }
        public bool? CollectionAlerted { get; set; }
        public Guid? CollectionStatusUid { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public DateTime? DischargeTime { get; set; }
        public int? EligibilityStatus { get; set; }
        public string EligibilityNote { get; set; }
        public string PlanMemberID { get; set; }
        public string EligibilitySubscriberID { get; set; }
        public string OtherPayerTypeCode { get; set; }
        public Guid? PatientId { get; set; }
        /// <summary>
        /// A plain int, so an occupancy status that was never set reads as 0.
        /// </summary>
        public int RoomOccupancyStatus { get; set; }
        public Guid? RoomId { get; set; }
        public int RoomType { get; set; }
        public Guid? ServiceSiteId { get; set; }
        public string ScheduleType { get; set; }
        /// <summary>
        /// Starts null. Each VisitNoteSummaryDto in it carries its own AppointmentId and VisitId.
        /// </summary>
        public List<VisitNoteSummaryDto> VisitNoteSummaries { get; set; }
    }
}
