namespace cyviRix.FrameworkBO.Repositories.Models
{
    /// <summary>
    /// A patient's medical device history record, as device history mapping carries it. No caller
    /// reads its members yet.
    /// </summary>
    public class PatientMedicalDeviceHistoryDto
    {
    }
}
