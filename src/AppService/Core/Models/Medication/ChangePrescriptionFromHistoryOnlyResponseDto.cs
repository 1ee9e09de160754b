/*
 * Declares a change-prescription-from-history response class with no members.
 */
namespace AppService.Core.Models.Medication
{
    public class ChangePrescriptionFromHistoryOnlyResponseDto
    {
    }
}
