/*
 * Lists response statuses with explicit values, running from ALL at 0 to ERROR_ONLY at 8.
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum ResponseStatusEnum
    {
        ALL = 0,
        ACCEPTED = 1,
        REJECTED = 2,
        PENDING = 3,
        FORWARDED = 4,
        INFORMATIONAL = 5,
        UNKNOWN = 6,
        ERRORED = 7,
        ERROR_ONLY = 8
    }
}
