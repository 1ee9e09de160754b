/*
 * Declares the internal class FoxitLicenseService, which has no members.
 */
namespace cyviRix.FrameworkBO.PDFAttachment
{
    class FoxitLicenseService
    {
    }
}
