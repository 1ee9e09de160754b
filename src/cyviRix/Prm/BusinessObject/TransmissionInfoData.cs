using System;
using System.Xml.Linq;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The TransmissionInfo element of a prescription request: the outbound order that carried it.
    /// </summary>
    public class TransmissionInfoData
    {
        private readonly XElement element;
        private readonly Action changed;

        /// <summary>
        /// changed is called after each value set, so the owner can write its XML back.
        /// </summary>
        public TransmissionInfoData(XElement element, Action changed)
        {
            this.element = element;
            this.changed = changed;
        }

        public Guid OrderUid
        {
            get => XmlValues.GetGuid(element, "OrderUid");
            set { XmlValues.Set(element, "OrderUid", value); changed?.Invoke(); }
        }

        public string OrderID
        {
            get => XmlValues.GetString(element, "OrderID");
            set { XmlValues.Set(element, "OrderID", value); changed?.Invoke(); }
        }

        public DateTime OrderDateTime
        {
            get => XmlValues.GetDateTime(element, "OrderDateTime");
            set { XmlValues.Set(element, "OrderDateTime", value); changed?.Invoke(); }
        }
    }
}
