namespace cyviRix.FrameworkBO.Services.License.Models
{
    /// <summary>
    /// The answer to a look-up of the account that the licence registration belongs to. No caller
    /// in this build reads a member of it.
    /// </summary>
    public class RegistrationCustomerLicenseAccountResponse
    {
    }
}
