using System.ServiceModel;

namespace FrameworkBO.CardProc
{
    /// <summary>
    /// The card processing gateway's service (EP.Enterprise.API). Each call signs in with the
    /// merchant's gateway user name and password and runs a query: clauses "(X=value)" joined by
    /// "&amp;&amp;", where X is a field code of the queried records.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "IService1")]
    public interface IService1
    {
        /// <summary>
        /// The card transactions that match query, e.g. "(H=1234)" for transaction 1234.
        /// </summary>
        [OperationContract]
        api_TransactionQryResponse Transaction_Query(string userName, string password, string query);

        /// <summary>
        /// The recurring schedule payments that match query, e.g.
        /// "(E=merchant)&amp;&amp;(B=2)&amp;&amp;(H=3)&amp;&amp;(C='MM/dd/yyyy')" for the recurring payments
        /// charged for a merchant on a date.
        /// </summary>
        [OperationContract]
        api_RecurringScheduleQryResponse RecurringSchedule_Query(string userName, string password, string query);
    }
}
