namespace AppService.Core.Models.Appointments
{
    /// <summary>
    /// What a calendar schedules: a provider's time or a resource (room, equipment).
    /// </summary>
    public enum ScheduleTypes
    {
        Provider = 0,
        Resource = 1
    }
}
