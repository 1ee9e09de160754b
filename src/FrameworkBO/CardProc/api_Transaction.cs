using System.Runtime.Serialization;

namespace FrameworkBO.CardProc
{
    /// <summary>
    /// A card transaction: its amount and, for a partial approval, the part approved.
    /// </summary>
    [DataContract(Name = "api_Transaction", Namespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API")]
    public class api_Transaction
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int ConsentID { get; set; }

        [DataMember]
        public decimal AMOUNT { get; set; }

        [DataMember]
        public bool IsPartialApproval { get; set; }

        [DataMember]
        public decimal PartialAuthApproved { get; set; }

        [DataMember]
        public string CARD_TYPE { get; set; }
    }
}
