/*
 * Disposition status enum whose sole value, Deny, equals 0.
 */
namespace AppService.Core.Models.RXDisposition
{
    public enum RxDispositionStatus
    {
        Deny
    }
}
