/*
 * Declares a find-control search DTO class with no members.
 */
namespace AppService.Core.Models.FindControl
{
    public class FindControlSearchDto
    {
    }
}
