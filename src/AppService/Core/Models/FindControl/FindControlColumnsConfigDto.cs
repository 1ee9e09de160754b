/*
 * Declares a find-control column configuration class with no members.
 */
namespace AppService.Core.Models.FindControl
{
    public class FindControlColumnsConfigDto
    {
    }
}
