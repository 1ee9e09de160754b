/*
 * Names two sources, HCC and CSC, fixed at values 0 and 1.
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum SourceIdEnum
    {
        HCC = 0,
        CSC = 1
    }
}
