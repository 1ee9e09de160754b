using System.Runtime.Serialization;

namespace FrameworkBO.CardProc
{
    /// <summary>
    /// One payment of a recurring schedule (consent): the merchant, the responsible party it was
    /// set up for (RPGUID, the practice's uid as text), the card transaction that charged it and the
    /// scheduled amount.
    /// </summary>
    [DataContract(Name = "api_RecurringSchedule", Namespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API")]
    public class api_RecurringSchedule
    {
        [DataMember]
        public int MerchID { get; set; }

        [DataMember]
        public int ConsentID { get; set; }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string RPGUID { get; set; }

        [DataMember]
        public int TxID { get; set; }

        [DataMember]
        public decimal PaymentAmt { get; set; }
    }
}
