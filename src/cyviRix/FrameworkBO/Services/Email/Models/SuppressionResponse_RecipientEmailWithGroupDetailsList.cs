namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The suppressions per unsubscribe group.
    /// </summary>
    public class SuppressionResponse_RecipientEmailWithGroupDetailsList
    {
    }
}
