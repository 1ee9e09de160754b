/*
 * Declares AslvLabDto, a class that has no members at all.
 */
namespace AppService.Core.Models.FND.ActivitySinceLastVisit
{
    public class AslvLabDto
    {
    }
}
