using System.Collections.Generic;
using System.Linq;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject.MessageRxRefillData
{
    /// <summary>
    /// The refill requests held in a refill message's MessageXML.
    /// </summary>
    public class RxRefillData : XmlData
    {
        public RxRefillData(IEntityObject owner, string column) : base(owner, column, "MessageRxRefillData") { }

        public IList<RxRefillItem> RxRefillItems =>
            XmlValues.GetOrAdd(Root, "RxRefillItems").Elements("RxRefillItem").Select(e => new RxRefillItem(e, () => SetChanged(true))).ToList();

        /// <summary>
        /// Copies this data, as held by the child context's message, into the parent context's
        /// message.
        /// </summary>
        public void CopyToParentContext(Message_Rx_Refill_Request source, Message_Rx_Refill_Request target)
        {
            SetChanged(true);
            target.MessageDataXML.Set(source.MessageXML);
        }
    }
}
