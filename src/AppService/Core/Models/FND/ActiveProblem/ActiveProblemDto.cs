/*
 * Declares an active-problem DTO class that has no members.
 */
namespace AppService.Core.Models.FND.ActiveProblem
{
    public class ActiveProblemDto
    {
    }
}
