/*
 * Declares a medical device DTO class that has no members.
 */
namespace AppService.Core.Models.History
{
    public class MedicalDeviceDto
    {
    }
}
