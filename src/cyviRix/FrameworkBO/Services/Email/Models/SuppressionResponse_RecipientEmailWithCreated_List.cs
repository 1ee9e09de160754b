namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// The globally suppressed addresses, each with when it was suppressed.
    /// </summary>
    public class SuppressionResponse_RecipientEmailWithCreated_List
    {
    }
}
