/*
 * Declares a patient connect cancellation configuration class with no members.
 */
namespace AppService.Core.Models.PatientConnect
{
    public class PatientConnectConfigurationCancellationDto
    {
    }
}
