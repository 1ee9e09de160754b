/*
 * Names two file types, CLM and CSI, fixed at values 0 and 1.
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum FileTypeEnum
    {
        CLM = 0,
        CSI = 1
    }
}
