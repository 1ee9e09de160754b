using System;
using System.Globalization;
using System.Xml.Linq;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;

namespace FrameworkBO.Util.NCPDPD
{
    /// <summary>
    /// Builds the refill response (NCPDP SCRIPT 10.6, Surescripts 6.1) that Corepoint passes on to
    /// the pharmacy for one item of a refill request message.
    /// </summary>
    public class V6R1eRxRefillResponseCorepointXMLGenerator
    {
        private static readonly XNamespace Script = "http://www.ncpdp.org/schema/SCRIPT";

        /// <summary>
        /// Header: the pharmacy's NCPDP id (of the visit medication's pharmacy) as To, the
        /// prescriber's SPI as From, the item's order id as MessageID, the request it answers as
        /// RelatesToMessageID, the order time in UTC as SentTime and the item's prescriber order
        /// number. Body: the response (AcceptRefillRequest 1 Approved, 2 ApprovedWithChanges, a
        /// deny-with-new item DeniedNewPrescriptionToFollow, anything else Denied), the patient,
        /// the prescriber and, when the item has a visit medication, the medication with its
        /// directions.
        /// </summary>
        public XDocument GenerateRxRefillRequest(Message_Rx_Refill_Request msg, RxRefillItem rxRefillItem)
        {
            RelVisitMedication rvm = rxRefillItem.RelVisitMedicationUid == Guid.Empty
                ? null
                : new RelVisitMedicationFactory(msg.Context).FindObject(rxRefillItem.RelVisitMedicationUid);
            Provider prescriber = rxRefillItem.ProviderUid == Guid.Empty
                ? null
                : new ProviderFactory(msg.Context).FindObject(rxRefillItem.ProviderUid);
            Person patient = msg.PersonUid == Guid.Empty ? null : new PersonFactory(msg.Context).FindObject(msg.PersonUid);

            XElement body = new XElement(Script + "RefillResponse",
                new XElement(Script + "Response", new XElement(Script + ResponseCode(rxRefillItem))),
                PersonElement("Patient", patient),
                PersonElement("Prescriber", prescriber?.Person,
                    new XElement(Script + "Identification",
                        new XElement(Script + "SPI", prescriber?.SPI),
                        new XElement(Script + "NPI", prescriber?.NPI))));
            if (rvm?.MedicationSIG != null)
            {
                body.Add(new XElement(Script + "MedicationPrescribed",
                    new XElement(Script + "DrugDescription", rvm.MedicationSIG.DrugName),
                    new XElement(Script + "DrugCoded", new XElement(Script + "ProductCode", rvm.MedicationSIG.NDC)),
                    new XElement(Script + "Directions", rvm.MedicationSIG.FullTextSIG)));
            }

            return new XDocument(
                new XElement(Script + "Message",
                    new XAttribute("version", "010"),
                    new XAttribute("release", "006"),
                    new XElement(Script + "Header",
                        new XElement(Script + "To", new XAttribute("Qualifier", "P"), rvm?.Pharmacy?.MasterPharmacy?.PharmacyID),
                        new XElement(Script + "From", new XAttribute("Qualifier", "D"), prescriber?.SPI),
                        new XElement(Script + "MessageID", rxRefillItem.TransmissionInfo.OrderID),
                        new XElement(Script + "RelatesToMessageID", rxRefillItem.RelatesToMessageID),
                        new XElement(Script + "SentTime", rxRefillItem.TransmissionInfo.OrderDateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.f'Z'", CultureInfo.InvariantCulture)),
                        new XElement(Script + "PrescriberOrderNumber", rxRefillItem.PrescriberOrderNumber)),
                    new XElement(Script + "Body", body)));
        }

        private static string ResponseCode(RxRefillItem rxRefillItem)
        {
            if (rxRefillItem.IsDenyWithNewForIllegalEPCSReplace || rxRefillItem.IsDenyWithNewProviderChange)
            {
                return "DeniedNewPrescriptionToFollow";
            }
            switch (rxRefillItem.AcceptRefillRequest)
            {
                case 1:
                    return "Approved";
                case 2:
                    return "ApprovedWithChanges";
                default:
                    return "Denied";
            }
        }

        private static XElement PersonElement(string name, Person person, params object[] content)
        {
            return new XElement(Script + name,
                content,
                new XElement(Script + "Name",
                    new XElement(Script + "LastName", person?.LastName),
                    new XElement(Script + "FirstName", person?.FirstName)),
                person == null || !person.Birthdate.HasValue
                    ? null
                    : new XElement(Script + "DateOfBirth", person.Birthdate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
        }
    }
}
