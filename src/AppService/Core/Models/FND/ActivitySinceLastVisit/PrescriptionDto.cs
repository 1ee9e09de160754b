/*
 * Declares a prescription DTO class here that has no members.
 */
namespace AppService.Core.Models.FND.ActivitySinceLastVisit
{
    public class PrescriptionDto
    {
    }
}
