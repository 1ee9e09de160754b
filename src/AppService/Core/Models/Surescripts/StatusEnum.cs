/*
 * Request statuses: SameRequest 0, MissingData 1, ChangedRequest 2.
 */
namespace AppService.Core.Models.Surescripts
{
    public enum StatusEnum
    {
        SameRequest,
        MissingData,
        ChangedRequest
    }
}
