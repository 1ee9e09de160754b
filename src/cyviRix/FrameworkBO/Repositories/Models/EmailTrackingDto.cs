namespace cyviRix.FrameworkBO.Repositories.Models
{
    /// <summary>
    /// A stored record of a sent email.
    /// </summary>
    public class EmailTrackingDto
    {
    }
}
