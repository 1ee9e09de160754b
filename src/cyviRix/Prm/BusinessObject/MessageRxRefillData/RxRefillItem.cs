/*
 * Wraps one RxRefillItem XML element. Each property reads a child value through XmlValues, and
 * each setter writes the value back and then calls the shared changed callback so the owner can
 * mark its data changed. RequestInfo and TransmissionInfo wrap child elements and receive the same
 * callback, so their writes notify the owner too. The element and the callback are the only state
 * kept, so every read goes to the XML.
 */
using System;
using System.Xml.Linq;

namespace cyviRix.Prm.BusinessObject.MessageRxRefillData
{
    /// <summary>
    /// One refill request inside a refill message's data. Values are read from and written to the
    /// item's XML element, and each write is passed on to the message's MessageXML.
    /// </summary>
    public class RxRefillItem
    {
        /// <summary>
        /// The item's own element; every property reads from and writes to it.
        /// </summary>
        private readonly XElement element;
        /// <summary>
        /// May be null. Every setter calls it through ?., so an item built without a callback still
        /// writes to the XML but notifies no one.
        /// </summary>
        private readonly Action changed;

        /// <summary>
        /// changed is called after each value set, so the owner can write its XML back.
        /// </summary>
        public RxRefillItem(XElement element, Action changed)
        {
            this.element = element;
            this.changed = changed;
        }

        public RequestSource RefillRequestSource
        {
            get
            {
                RequestSource source;
                // Parses the stored text with Enum.TryParse, which accepts member names and
                // numbers: "Manual" and "2" both give Manual. A number with no member, such as
                // "7", comes back as is. A missing or unparseable value gives
                // default(RequestSource), which is 0 and matches no named member.
                return Enum.TryParse(XmlValues.GetString(element, "RefillRequestSource"), out source) ? source : default(RequestSource);
            }
            // Stores the member name, such as "RxHubManual". A value with no named member is
            // stored as its number.
            set { XmlValues.Set(element, "RefillRequestSource", value.ToString()); changed?.Invoke(); }
        }

        /// <summary>
        /// Each read builds a new wrapper around the child element that XmlValues.GetOrAdd returns,
        /// passing this item's callback.
        /// </summary>
        public RequestInfoData RequestInfo => new RequestInfoData(XmlValues.GetOrAdd(element, "RequestInfo"), changed);

        public TransmissionInfoData TransmissionInfo => new TransmissionInfoData(XmlValues.GetOrAdd(element, "TransmissionInfo"), changed);

        public string PrescriberOrderNumber
        {
            get => XmlValues.GetString(element, "PrescriberOrderNumber");
            set { XmlValues.Set(element, "PrescriberOrderNumber", value); changed?.Invoke(); }
        }

        public string RelatesToMessageID
        {
            get => XmlValues.GetString(element, "RelatesToMessageID");
            set { XmlValues.Set(element, "RelatesToMessageID", value); changed?.Invoke(); }
        }

        public string ConnectiveRxTransactionID
        {
            get => XmlValues.GetString(element, "ConnectiveRxTransactionID");
            set { XmlValues.Set(element, "ConnectiveRxTransactionID", value); changed?.Invoke(); }
        }

        /// <summary>
        /// The Guid properties below are read through XmlValues.GetGuid and written through
        /// XmlValues.Set, then notify the owner the same way as the string properties.
        /// </summary>
        public Guid RelVisitMedicationUid
        {
            get => XmlValues.GetGuid(element, "RelVisitMedicationUid");
            set { XmlValues.Set(element, "RelVisitMedicationUid", value); changed?.Invoke(); }
        }

        public Guid ProviderUid
        {
            get => XmlValues.GetGuid(element, "ProviderUid");
            set { XmlValues.Set(element, "ProviderUid", value); changed?.Invoke(); }
        }

        public Guid RequestProviderUid
        {
            get => XmlValues.GetGuid(element, "RequestProviderUid");
            set { XmlValues.Set(element, "RequestProviderUid", value); changed?.Invoke(); }
        }

        public Guid SubmitByUid
        {
            get => XmlValues.GetGuid(element, "SubmitByUid");
            set { XmlValues.Set(element, "SubmitByUid", value); changed?.Invoke(); }
        }

        public Guid SendCompletionToUserGuid
        {
            get => XmlValues.GetGuid(element, "SendCompletionToUserGuid");
            set { XmlValues.Set(element, "SendCompletionToUserGuid", value); changed?.Invoke(); }
        }

        /// <summary>
        /// 0 denies the request; 1 and 2 accept it.
        /// </summary>
        public int AcceptRefillRequest
        {
            // Read through XmlValues.GetInt. This class does not check the value against 0, 1 and
            // 2, so any int is stored as given.
            get => XmlValues.GetInt(element, "AcceptRefillRequest");
            set { XmlValues.Set(element, "AcceptRefillRequest", value); changed?.Invoke(); }
        }

        public bool RxWorkflowProcessed
        {
            get => XmlValues.GetBool(element, "RxWorkflowProcessed");
            set { XmlValues.Set(element, "RxWorkflowProcessed", value); changed?.Invoke(); }
        }

        public bool IsNonElectronicAcceptResponse
        {
            get => XmlValues.GetBool(element, "IsNonElectronicAcceptResponse");
            set { XmlValues.Set(element, "IsNonElectronicAcceptResponse", value); changed?.Invoke(); }
        }

        public bool IsDenyWithNewForIllegalEPCSReplace
        {
            get => XmlValues.GetBool(element, "IsDenyWithNewForIllegalEPCSReplace");
            set { XmlValues.Set(element, "IsDenyWithNewForIllegalEPCSReplace", value); changed?.Invoke(); }
        }

        public bool IsDenyWithNewProviderChange
        {
            get => XmlValues.GetBool(element, "IsDenyWithNewProviderChange");
            set { XmlValues.Set(element, "IsDenyWithNewProviderChange", value); changed?.Invoke(); }
        }

        /// <summary>
        /// Writes the message data, with this item's transmission info, back to the message.
        /// </summary>
        public void SetTransmissionInfoChanged(Message_Rx_Refill_Request message)
        {
            // Marks the given message's MessageDataXML changed through SetChanged(true). It reads
            // nothing from this item and does not call the changed callback.
            message.MessageDataXML.SetChanged(true);
        }
    }
}
