/*
 * Declares a patient connect consent configuration class with no members.
 */
namespace AppService.Core.Models.PatientConnect
{
    public class PatientConnectConfigurationConsentDto
    {
    }
}
