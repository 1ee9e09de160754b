/*
 * Declares a current user class that has no members.
 */
namespace AppService.Core.Models.Users
{
    public class CurrentUser
    {
    }
}
