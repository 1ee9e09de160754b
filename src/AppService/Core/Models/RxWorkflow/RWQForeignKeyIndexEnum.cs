/*
 * Queue foreign key index values: Unsent 0, Refill 1, Change 2.
 */
namespace AppService.Core.Models.RxWorkflow
{
    public enum RWQForeignKeyIndexEnum
    {
        Unsent,
        Refill,
        Change
    }
}
