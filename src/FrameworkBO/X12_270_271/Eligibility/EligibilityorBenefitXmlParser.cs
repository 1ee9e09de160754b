/*
 * Static readers that pull values out of a Loop 2110 XML node. EligibilityorBenefit_XmlNodeList
 * returns the node's EligibilityorBenefit children. Each other method takes one such child,
 * selects a direct child element by relative XPath and returns its text through
 * XmlUtil.GetElementValue. SelectSingleNode yields null when the element is absent, so what
 * callers receive in that case depends on GetElementValue.
 */
using System.Xml;
using cyviRix.Framework.Xml;

namespace FrameworkBO.X12_270_271.Eligibility
{
    /// <summary>
    /// Static class to parse Loop 2110 segments.
    /// </summary>
    public static class EligibilityorBenefitXmlParser
    {
        /// <summary>
        /// The Monitary amount for the EligibilityorBenefitInformation.
        /// </summary>
        /// <param name="eligibilityorBenefit"></param>
        /// <returns></returns>
        public static string Copay(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./MonetaryAmount"));
        }

        public static string CoverageLevelCode(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./CoverageLevelCode"));
        }

        public static string Deductible(XmlNode eligibilityorBenefit)
        {
            // Reads the same MonetaryAmount element as Copay, so both return identical text; the
            // caller's context decides which meaning applies.
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit
                                                     .SelectSingleNode("./MonetaryAmount"));
        }

        /// <summary>
        /// Reads the Quantity element rather than MonetaryAmount, and returns it as text like the
        /// other readers.
        /// </summary>
        public static string DeductibleQuanity(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit
                                                     .SelectSingleNode("./Quantity"));
        }

        public static string EligibilityorBenefitInformation(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit
                                                     .SelectSingleNode("./EligibilityorBenefitInformation"));
        }

        public static string InPlanNetworkIndicator(XmlNode eligibilityorBenefit)
        {
            // The only reader that passes a second argument, "Y", to GetElementValue.
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./YesorNoInPlanNetworkIndicator"), "Y");
        }

        public static string InsuranceTypeCode(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./InsuranceTypeCode"));
        }

        public static string Percent(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./Percent"));
        }

        public static string ServiceTypeCode(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit
                                                     .SelectSingleNode("./ServiceTypeCode"));
        }

        public static string TimePeriodQualifier(XmlNode eligibilityorBenefit)
        {
            return XmlUtil.GetElementValue<string>(eligibilityorBenefit.SelectSingleNode("./TimePeriodQualifier"));
        }

        public static XmlNodeList EligibilityorBenefit_XmlNodeList(XmlNode Loop2110)
        {
            // Only direct EligibilityorBenefit children match, so nested ones deeper in the loop
            // are not returned. An empty XmlNodeList comes back when none exist.
            return Loop2110.SelectNodes("./EligibilityorBenefit");
        }
    }
}
