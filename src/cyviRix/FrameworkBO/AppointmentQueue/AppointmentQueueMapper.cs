/*
 * Configures how AutoMapper turns an appointment queue detail business object into its DTO. The
 * constructor registers one map, and its member rules read from the source object. Where the
 * source uses Guid.Empty or DateTime.MinValue to mean no value, the two private helpers turn it
 * into null for the DTO.
 */
using System;
using AppService.Core.ExtensionMethods;
using AppService.Core.Models.AppointmentQueue;
using AppService.Core.Models.Appointments;
using AutoMapper;

namespace cyviRix.FrameworkBO.AppointmentQueue
{
  /// <summary>
  /// Because this is a Profile, the map is registered when AutoMapper loads and constructs the
  /// profile.
  /// </summary>
  public class AppointmentQueueMapper : Profile
  {
    /// <summary>
    /// Gives null for Guid.Empty and passes any other value through unchanged.
    /// </summary>
    private Guid? EmptyGuidToNull(Guid test)
    {
      if (test == Guid.Empty)
        return null;
      return test;
    }

    /// <summary>
    /// A DateTime.MinValue date, such as an unset PatientDob, becomes a null DateOfBirth.
    /// </summary>
    private DateTime? MinDateToNull(DateTime test)
    {
      if (test == DateTime.MinValue)
        return null;
      return test;
    }

    public AppointmentQueueMapper()
    {
      // EligibilityNote and VisitNoteSummaries are ignored and stay at their defaults.
      // ScheduleType becomes the enum member's name, or null when ScheduleTypes has no member for
      // the value.
      CreateMap<cyviRix.Prm.BusinessObject.AppointmentQueueDetail, AppService.Core.Models.AppointmentQueue.AppointmentQueueDetailDto>()
        .ForMember(d => d.AccountId, o => o.MapFrom(s => EmptyGuidToNull(s.AccountUid)))
        .ForMember(d => d.AppointmentId, o => o.MapFrom(s => s.AppointmentUid))
        .ForMember(d => d.AppointmentStatusId, o => o.MapFrom(s => EmptyGuidToNull(s.AppointmentStatusUid)))
        .ForMember(d => d.AppointmentTime, o => o.MapFrom(s => s.Appointment.StartDateTime))
        .ForMember(d => d.CalendarId, o => o.MapFrom(s => s.CalendarUid))
        .ForMember(d => d.CheckInTime, o => o.MapFrom(s => s.DerivedCheckedInDateTimeNull))
        .ForMember(d => d.CollectionAlerted, o => o.MapFrom(s => s.CollectionAlertedNull))
        .ForMember(d => d.CollectionStatusUid, o => o.MapFrom(s => EmptyGuidToNull(s.CollectionStatusUid)))
        .ForMember(d => d.DateOfBirth, o => o.MapFrom((s => MinDateToNull(s.PatientDob))))
        .ForMember(d => d.DischargeTime, o => o.MapFrom(s => s.DerivedDischargedDateTimeNull))
        .ForMember(d => d.EligibilityNote, o => o.Ignore())
        .ForMember(d => d.EligibilityStatus, o => o.MapFrom(s => s.EligibilityStatusNull))
        .ForMember(d => d.PatientId, o => o.MapFrom(s => EmptyGuidToNull(s.PatientUid)))
        .ForMember(d => d.RoomOccupancyStatus, o => o.MapFrom(s => s.RoomOccupancyStatus))
        .ForMember(d => d.RoomId, o => o.MapFrom(s => EmptyGuidToNull(s.RoomUid)))

        .ForMember(d => d.RoomType, o => o.MapFrom(s => RoomMapper.MapFromRoomType(s.RoomType)))

        .ForMember(d => d.ServiceSiteId, o => o.MapFrom(s => EmptyGuidToNull(s.ServiceSiteUid)))
        .ForMember(d => d.ScheduleType, o => o.MapFrom(s => Enum.GetName(typeof(ScheduleTypes), s.ScheduleType)))
        .ForMember(d => d.VisitNoteSummaries, o => o.Ignore())
      ;
    }
  }
}
