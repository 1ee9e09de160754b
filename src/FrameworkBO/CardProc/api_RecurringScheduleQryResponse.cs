using System.Runtime.Serialization;

namespace FrameworkBO.CardProc
{
    /// <summary>
    /// The recurring schedule payments a schedule query found.
    /// </summary>
    [DataContract(Name = "api_RecurringScheduleQryResponse", Namespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API")]
    public class api_RecurringScheduleQryResponse
    {
        [DataMember]
        public int NumRecords { get; set; }

        [DataMember]
        public api_RecurringSchedule[] Schedule { get; set; }
    }
}
