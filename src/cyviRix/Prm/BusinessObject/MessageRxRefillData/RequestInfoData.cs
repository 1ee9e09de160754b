using System;
using System.Xml.Linq;

namespace cyviRix.Prm.BusinessObject.MessageRxRefillData
{
    /// <summary>
    /// The identifiers of the pharmacy's original request.
    /// </summary>
    public class RequestInfoData
    {
        private readonly XElement element;
        private readonly Action changed;

        /// <summary>
        /// changed is called after each value set, so the owner can write its XML back.
        /// </summary>
        public RequestInfoData(XElement element, Action changed)
        {
            this.element = element;
            this.changed = changed;
        }

        public string MessageID
        {
            get => XmlValues.GetString(element, "MessageID");
            set { XmlValues.Set(element, "MessageID", value); changed?.Invoke(); }
        }

        public string PrescriberOrderNumber
        {
            get => XmlValues.GetString(element, "PrescriberOrderNumber");
            set { XmlValues.Set(element, "PrescriberOrderNumber", value); changed?.Invoke(); }
        }
    }
}
