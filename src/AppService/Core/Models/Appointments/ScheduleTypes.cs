namespace AppService.Core.Models.Appointments
{
    public enum ScheduleTypes
    {
    }
}
