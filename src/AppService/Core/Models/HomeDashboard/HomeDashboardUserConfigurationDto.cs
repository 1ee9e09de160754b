/*
 * Declares a home dashboard user configuration class with no members.
 */
namespace AppService.Core.Models.HomeDashboard
{
    public class HomeDashboardUserConfigurationDto
    {
    }
}
