/*
 * Selects Production (0) or Testing (1); Production is the enum's default value.
 */
namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    public enum SubmissionModeEnum
    {
        Production = 0,
        Testing = 1
    }
}
