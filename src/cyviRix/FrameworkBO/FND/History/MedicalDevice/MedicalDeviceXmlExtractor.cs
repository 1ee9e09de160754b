/*
 * Turns two XML strings into device data objects. Device XML uses a default namespace and is
 * queried with XPath through the prefix ns; unique-device XML is queried with plain element names
 * under NlmMedicalDeviceUdiDto. Each field's text is passed through HandleDoesNotExist, so a
 * missing or empty element becomes a readable placeholder naming that field instead of null. Null
 * or empty input returns a fresh object without parsing, and malformed XML makes XDocument.Parse
 * throw.
 */
using System.Xml.Linq;
using cyviRix.Framework.Xml;

namespace cyviRix.FrameworkBO.FND.History.MedicalDevice
{
    public class MedicalDeviceXmlExtractor : CyviRixlDeviceXmlExtractor
    {
        #region Methods

        #region Public Methods

        public MedicalDeviceData GetMedicalDeviceData(string deviceXml)
        {
            var medicalDeviceData = new MedicalDeviceData();

            // Parsing an empty string would throw, so this returns early; the object keeps its
            // constructor defaults and gets no placeholder text.
            if (string.IsNullOrEmpty(deviceXml))
            {
                return medicalDeviceData;
            }

            var xDocument = XDocument.Parse(deviceXml);
            // In XPath 1.0, names without a prefix don't match elements in a default namespace, so
            // every query below uses the ns prefix through this manager.
            var namespaceManager = XUtil.GetDefaultNamespaceManager(xDocument, "ns");

            // The second argument only labels the placeholder; for example, a document without
            // brandName gives BrandName the text "gudid.device.brandName does not exist.".
            medicalDeviceData.DeviceName = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:gmdnTerms/ns:gmdn/ns:gmdnPTName", namespaceManager), "gudid.device.gmdnTerms.gmdn.GmdnPtName");
            medicalDeviceData.DeviceDescription = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:deviceDescription", namespaceManager), "gudid.device.deviceDescription");
            medicalDeviceData.MriSafetyStatus = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:MRISafetyStatus", namespaceManager), "gudid.device.MRISafetyStatus");
            medicalDeviceData.ContainsNaturalRubberLatex = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:labeledContainsNRL", namespaceManager), "gudid.device.labeledContainsNRL");
            medicalDeviceData.CompanyName = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:companyName", namespaceManager), "gudid.device.companyName");
            medicalDeviceData.BrandName = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:brandName", namespaceManager), "gudid.device.brandName");
            medicalDeviceData.ModelNumber = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:versionModelNumber", namespaceManager), "gudid.device.versionModelNumber");
            medicalDeviceData.DeviceHctp = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//ns:device/ns:deviceHCTP", namespaceManager), "gudid.device.deviceHCTP");

            return medicalDeviceData;
        }

        public MedicalDeviceUniqueDeviceData GetMedicalDeviceUniqueDeviceData(string uniqueDeviceXml)
        {
            var medicalDeviceData = new MedicalDeviceUniqueDeviceData();

            if (string.IsNullOrEmpty(uniqueDeviceXml))
            {
                return medicalDeviceData;
            }

            // No namespace manager is passed here, so these paths match only elements with no
            // namespace.
            var xDocument = XDocument.Parse(uniqueDeviceXml);

            medicalDeviceData.ExpirationDate = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/ExpirationDate"), "NlmMedicalDeviceUdiDto.ExpirationDate");
            medicalDeviceData.UniqueDeviceIdentifier = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/UniqueDeviceIdentifier"), "NlmMedicalDeviceUdiDto.UniqueDeviceIdentifier");
            medicalDeviceData.DeviceIdentifier = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/DeviceIdentifier"), "NlmMedicalDeviceUdiDto.DeviceIdentifier");
            medicalDeviceData.LotNumber = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/LotNumber"), "NlmMedicalDeviceUdiDto.LotNumber");
            medicalDeviceData.SerialNumber = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/SerialNumber"), "NlmMedicalDeviceUdiDto.SerialNumber");
            // Dates stay raw strings; nothing here parses or checks their format.
            medicalDeviceData.ManufacturingDate = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/ManufacturingDate"), "NlmMedicalDeviceUdiDto.ManufacturingDate");
            medicalDeviceData.IssuingAgency = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/IssuingAgency"), "NlmMedicalDeviceUdiDto.IssuingAgency");
            medicalDeviceData.DonationId = HandleDoesNotExist(XUtil.GetElementText(xDocument, "//NlmMedicalDeviceUdiDto/DonationId"), "NlmMedicalDeviceUdiDto.DonationId");

            return medicalDeviceData;
        }

        /// <summary>
        /// Only null or empty counts as missing, so whitespace-only text is returned unchanged. The
        /// placeholder is an ordinary string, so callers can tell it from real content only by its
        /// " does not exist." suffix.
        /// </summary>
        private string HandleDoesNotExist(string elementText, string elementName)
        {
            if (string.IsNullOrEmpty(elementText))
            {
                return elementName + " does not exist.";
            }

            return elementText;
        }

        #endregion

        #endregion
    }
}
