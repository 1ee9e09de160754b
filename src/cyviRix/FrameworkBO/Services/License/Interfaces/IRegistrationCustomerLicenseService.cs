using cyviRix.FrameworkBO.Services.License.Models;

namespace cyviRix.FrameworkBO.Services.License.Interfaces
{   
    /// <summary>
    /// It would appear that the ClearGage Sys SHA256 Crypto process cannot be used to
    /// Encode/Decoded the contents from the Assets datatable
    /// </summary>
    public interface IRegistrationCustomerLicenseService
    {
        /// <summary>
        /// Looks up one named asset from the licence registration.
        /// </summary>
        RegistrationCustomerLicenseResponse ReadAsset(string assetName);
        /// <summary>
        /// Reads the account that the licence belongs to.
        /// </summary>
        RegistrationCustomerLicenseAccountResponse ReadAccount();
    }
}
