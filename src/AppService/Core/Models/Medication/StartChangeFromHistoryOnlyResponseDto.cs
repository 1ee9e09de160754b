/*
 * Declares a start-change-from-history response class with no members.
 */
namespace AppService.Core.Models.Medication
{
    public class StartChangeFromHistoryOnlyResponseDto
    {
    }
}
