namespace cyviRix.FrameworkBO.Services.License.Models
{
    /// <summary>
    /// The answer to a look-up of one asset of the licence registration. No caller in this build
    /// reads a member of it.
    /// </summary>
    public class RegistrationCustomerLicenseResponse
    {
    }
}
