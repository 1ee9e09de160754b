/*
 * Holds one appointment-queue row, keyed by AppointmentUid through the Entity attribute. It
 * carries keys for the account, status, calendar, collection status, patient, room and site; the
 * patient's birth date; derived check-in and discharge times; collection, eligibility, room and
 * schedule values; and plan member and eligibility identifiers. Values go through Get and Set,
 * with nullable twins over the same column for some fields. The Appointment property resolves the
 * full appointment through the key.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AppointmentUid")]
    public partial class AppointmentQueueDetail : EntityObject
    {
        public AppointmentQueueDetail(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AppointmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountUid { get => Get<Guid>(); set => Set(value); }
        public Guid AppointmentStatusUid { get => Get<Guid>(); set => Set(value); }
        public Guid CalendarUid { get => Get<Guid>(); set => Set(value); }
        public Guid CollectionStatusUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid RoomUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public DateTime PatientDob { get => Get<DateTime>(); set => Set(value); }
        public DateTime DerivedCheckedInDateTime { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// DerivedCheckedInDateTimeNull and DerivedDischargedDateTimeNull read the same columns as
        /// their plain twins, but as nullable, so an empty time reads as null.
        /// </summary>
        public DateTime? DerivedCheckedInDateTimeNull { get => Get<DateTime?>("DerivedCheckedInDateTime"); set => Set(value, "DerivedCheckedInDateTime"); }
        public DateTime DerivedDischargedDateTime { get => Get<DateTime>(); set => Set(value); }
        public DateTime? DerivedDischargedDateTimeNull { get => Get<DateTime?>("DerivedDischargedDateTime"); set => Set(value, "DerivedDischargedDateTime"); }
        public bool CollectionAlerted { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// CollectionAlerted and EligibilityStatus also come in nullable form over the same column.
        /// </summary>
        public bool? CollectionAlertedNull { get => Get<bool?>("CollectionAlerted"); set => Set(value, "CollectionAlerted"); }
        public int EligibilityStatus { get => Get<int>(); set => Set(value); }
        public int? EligibilityStatusNull { get => Get<int?>("EligibilityStatus"); set => Set(value, "EligibilityStatus"); }
        public int RoomOccupancyStatus { get => Get<int>(); set => Set(value); }
        public int RoomType { get => Get<int>(); set => Set(value); }
        public int ScheduleType { get => Get<int>(); set => Set(value); }
        public string PlanMemberID { get => Get<string>(); set => Set(value); }
        public string EligibilitySubscriberID { get => Get<string>(); set => Set(value); }
        public string OtherPayerTypeCode { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// AppointmentUid is both this row's primary key and the key used to fetch the Appointment.
        /// </summary>
        public Appointment Appointment => GetRelated<Appointment>("AppointmentUid");
    }

    public class AppointmentQueueDetailFactory : ObjectFactory<AppointmentQueueDetail>
    {
        public AppointmentQueueDetailFactory(ObjectContext context) : base(context) { }
    }
}
