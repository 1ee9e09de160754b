/*
 * Declares a find-control result DTO class with no members.
 */
namespace AppService.Core.Models.FindControl
{
    public class FindControlResultDto
    {
    }
}
