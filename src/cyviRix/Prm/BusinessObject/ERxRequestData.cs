/*
 * Wraps the eRxRequest XML held in a column of an owning entity and exposes RelatesToMessageID and
 * a TransmissionInfo section. The setter calls SetChanged(true) after writing. TransmissionInfo
 * builds a new wrapper on every read and hands it a callback that calls SetChanged(true).
 */
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The e-prescribing request of a visit medication (RelVisitMedication.eRxRequest).
    /// </summary>
    public class ERxRequestData : XmlData
    {
        public ERxRequestData(IEntityObject owner, string column) : base(owner, column, "eRxRequest") { }

        public string RelatesToMessageID
        {
            get => XmlValues.GetString(Root, "RelatesToMessageID");
            set { XmlValues.Set(Root, "RelatesToMessageID", value); SetChanged(true); }
        }

        public TransmissionInfoData TransmissionInfo => new TransmissionInfoData(XmlValues.GetOrAdd(Root, "TransmissionInfo"), () => SetChanged(true));
    }
}
