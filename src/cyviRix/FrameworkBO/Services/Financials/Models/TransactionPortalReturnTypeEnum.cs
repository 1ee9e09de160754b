/*
 * Lists the return types with explicit values and All at zero. Names that begin with a digit carry
 * a leading underscore because a C# identifier cannot start with a digit.
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum TransactionPortalReturnTypeEnum
    {
        All = 0,
        _835 = 1,
        _997 = 2,
        _999 = 3,
        _277 = 4,
        PFR = 5,
        TA1 = 6,
        TACK = 7,
        RPT00 = 8,
        RPT11 = 9,
        RPTCA = 10,
        RPTRS = 11,
        RPTSR = 12,
        RPTRD = 13,
        RPTRC = 14,
        RPTRG = 15,
        SR = 16,
        CA = 17,
        CR = 18,
        XS = 19,
        EC = 20,
        RE = 21,
        RR = 22,
        SEND = 23
    }
}
