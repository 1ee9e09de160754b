/*
 * Sig writer kinds; Medication is the only value and equals 0.
 */
namespace AppService.Core.Models.Medication
{
    public enum SigWriterType
    {
        Medication
    }
}
