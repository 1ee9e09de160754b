/*
 * Declares a consent parameters class that has no members.
 */
namespace AppService.Core.Repositories.Medication
{
    public class ConsentParameters
    {
    }
}
