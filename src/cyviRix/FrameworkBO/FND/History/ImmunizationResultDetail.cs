using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.FND.History
{
    /// <summary>
    /// Outcome of one immunization history change: success with the entries it touched, or the
    /// reason it failed.
    /// </summary>
    public class ImmunizationResultDetail
    {
        public bool Success { get; set; }
        public string ErrorDescription { get; set; }
        public List<ImmunizationHistory> ImmzHist { get; set; } = new List<ImmunizationHistory>();

        public static ImmunizationResultDetail Succeeded(ImmunizationHistory history)
        {
            var result = new ImmunizationResultDetail { Success = true };
            result.ImmzHist.Add(history);
            return result;
        }

        public static ImmunizationResultDetail Failed(string errorDescription)
        {
            return new ImmunizationResultDetail { Success = false, ErrorDescription = errorDescription };
        }
    }
}
