using System;
using System.Xml;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The pharmacy benefit coverage of a patient, read from the coverage element of an eRx
    /// eligibility response (PatienteRxEligibility.CoverageXML).
    /// </summary>
    public class eRxRXBenefitsCoverage
    {
        private readonly XmlElement coverage;

        public eRxRXBenefitsCoverage(XmlElement coverage)
        {
            this.coverage = coverage;
        }

        /// <summary>
        /// True when the coverage element's HasCoverage child reads 1, true or Y (in any case).
        /// </summary>
        public bool HasCoverage
        {
            get
            {
                string value = (coverage?["HasCoverage"]?.InnerText ?? string.Empty).Trim();
                return value == "1"
                    || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                    || value.Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
