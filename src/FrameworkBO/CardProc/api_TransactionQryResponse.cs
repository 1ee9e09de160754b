using System.Runtime.Serialization;

namespace FrameworkBO.CardProc
{
    /// <summary>
    /// The card transactions a transaction query found.
    /// </summary>
    [DataContract(Name = "api_TransactionQryResponse", Namespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API")]
    public class api_TransactionQryResponse
    {
        [DataMember]
        public int NumRecords { get; set; }

        [DataMember]
        public api_Transaction[] Transactions { get; set; }
    }
}
