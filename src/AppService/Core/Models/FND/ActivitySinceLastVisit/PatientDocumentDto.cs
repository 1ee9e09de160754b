/*
 * Declares a patient document DTO class that has no members.
 */
namespace AppService.Core.Models.FND.ActivitySinceLastVisit
{
    public class PatientDocumentDto
    {
    }
}
