using AppService.Core.Models.AppointmentQueue;
using AppService.Core.Models.Appointments;
using AppService.Frameworks.Validation;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.AppointmentQueue
{
    /// <summary>
    /// The front-desk appointment queue: its rows, one row, and the status and room changes made
    /// from it. Each call works in the caller's ObjectContext.
    /// </summary>
    public interface IAppointmentQueueService
    {
        CommandResult<AppointmentQueueDetailListDto> GetAppointments(ObjectContext context, AppointmentQueueRequestDto request, int resultLimit);

        CommandResult<AppointmentQueueDetailDto> GetAppointment(ObjectContext context, VisitAppointmentChangedDto request);

        CommandResult<AppointmentQueueDetailDto> UpdateAppointmentStatus(ObjectContext objectContext, AppointmentStatusUpdateRequest updateDto);

        CommandResult<AppointmentQueueDetailDto> UpdateRoom(ObjectContext objectContext, AppointmentRoomUpdateRequest updateDto);
    }
}
