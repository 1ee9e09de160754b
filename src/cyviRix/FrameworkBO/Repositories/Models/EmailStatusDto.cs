namespace cyviRix.FrameworkBO.Repositories.Models
{
    /// <summary>
    /// The stored status of an email address.
    /// </summary>
    public class EmailStatusDto
    {
    }
}
