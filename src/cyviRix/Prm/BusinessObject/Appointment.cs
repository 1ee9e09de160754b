/*
 * Represents a scheduled appointment. It holds keys to the patient, provider, service site, case,
 * status, type, phone, referring provider, room and calendar; its start, end, check-in and
 * discharge times; and text such as the reason and authorization code. Values go through the base
 * entity's Get and Set, and several date columns also have a nullable property over the same
 * column. Navigation properties resolve related objects from the key columns, and only the status
 * can be assigned that way.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Appointment : EntityObject
    {
        public Appointment(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AppointmentUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientCaseUid { get => Get<Guid>(); set => Set(value); }
        public Guid AppointmentStatusUid { get => Get<Guid>(); set => Set(value); }
        public Guid AppointmentTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid PhoneUid { get => Get<Guid>(); set => Set(value); }
        public Guid ReferredbyProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid RoomUid { get => Get<Guid>(); set => Set(value); }
        public Guid CalendarUid { get => Get<Guid>(); set => Set(value); }
        public DateTime StartDateTime { get => Get<DateTime>(); set => Set(value); }
        public DateTime EndDateTime { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// Uses the same EndDateTime column as EndDateTime, typed as nullable so a missing value
        /// reads as null. CheckinDateTimeNull and DischargeDateTimeNull follow the same pattern for
        /// their columns.
        /// </summary>
        public DateTime? EndDateTimeNull { get => Get<DateTime?>("EndDateTime"); set => Set(value, "EndDateTime"); }
        public DateTime CheckinDateTime { get => Get<DateTime>(); set => Set(value); }
        public DateTime? CheckinDateTimeNull { get => Get<DateTime?>("CheckinDateTime"); set => Set(value, "CheckinDateTime"); }
        public DateTime DischargeDateTime { get => Get<DateTime>(); set => Set(value); }
        public DateTime? DischargeDateTimeNull { get => Get<DateTime?>("DischargeDateTime"); set => Set(value, "DischargeDateTime"); }
        /// <summary>
        /// ReferringDate has only a nullable property, with no non-nullable twin.
        /// </summary>
        public DateTime? ReferringDate { get => Get<DateTime?>(); set => Set(value); }
        public string AuthorizationCode { get => Get<string>(); set => Set(value); }
        public string Reason { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public string TelehealthExternalUrl { get => Get<string>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Patient Patient => GetRelated<Patient>("PatientUid");
        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public ListServiceSite ServiceSite => GetRelated<ListServiceSite>("ServiceSiteUid");
        public PatientCase PatientCase => GetRelated<PatientCase>("PatientCaseUid");
        /// <summary>
        /// Unlike the other navigation properties, this one is writable. The setter passes the
        /// status to SetRelated with the AppointmentStatusUid column name, the same column that
        /// AppointmentStatusUid reads.
        /// </summary>
        public ListAppointmentStatus AppointmentStatus { get => GetRelated<ListAppointmentStatus>("AppointmentStatusUid"); set => SetRelated("AppointmentStatusUid", value); }
        public ListAppointmentType AppointmentType => GetRelated<ListAppointmentType>("AppointmentTypeUid");
        public Phone Phone => GetRelated<Phone>("PhoneUid");
    }

    public class AppointmentFactory : ObjectFactory<Appointment>
    {
        public AppointmentFactory(ObjectContext context) : base(context) { }
    }
}
