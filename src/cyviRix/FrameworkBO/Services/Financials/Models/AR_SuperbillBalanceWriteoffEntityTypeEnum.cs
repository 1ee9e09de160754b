/*
 * Marks whether a write-off targets a Superbill (0) or a SuperbillProcedure (1).
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum AR_SuperbillBalanceWriteoffEntityTypeEnum
    {
        Superbill = 0,
        SuperbillProcedure = 1
    }
}
