// Stand-in for the card processing gateway (EP.Enterprise.API): a WCF service on 127.0.0.1 that knows only the payments a test sets as due.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace Stubs.CardProc
{
    /// <summary>
    /// The gateway's service (contract IService1, BasicHttpBinding) at
    /// http://127.0.0.1:&lt;free port&gt;/CardProc/Service1.svc or at a given address. It holds no
    /// payment of its own: nothing is due until <see cref="SetDuePayment"/> says so. Any sign-in is
    /// accepted.
    /// Queries are clauses "(X=value)" joined by "&amp;&amp;"; a record matches when every clause
    /// matches one of its fields (a clause on an unknown field matches nothing).
    /// </summary>
    public sealed class CardGateway : IDisposable
    {
        private const string ContractNamespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API";

        private readonly ServiceHost host;
        private readonly Service service = new Service();

        private CardGateway(string url)
        {
            Url = url;
            host = new ServiceHost(service, new Uri(Url));
            host.AddServiceEndpoint(typeof(IService1), new BasicHttpBinding(), string.Empty);
            host.Open();
        }

        /// <summary>The service address.</summary>
        public string Url { get; }

        /// <summary>Starts the gateway on a free port of 127.0.0.1.</summary>
        public static CardGateway Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new CardGateway("http://127.0.0.1:" + port + "/CardProc/Service1.svc");
        }

        /// <summary>Starts the gateway at url (an http address on this machine); it holds no due payment either.</summary>
        public static CardGateway Start(string url)
        {
            return new CardGateway(url);
        }

        /// <summary>
        /// Makes a recurring schedule payment of the merchant due on dueDate and charged by card
        /// transaction transactionId for amount, set up for the responsible party
        /// responsiblePartyId (the practice's uid as text). An approvedAmount below amount makes
        /// the charge a partial approval of that much.
        /// </summary>
        public void SetDuePayment(int merchantId, DateTime dueDate, int transactionId, string responsiblePartyId, decimal amount, decimal? approvedAmount = null, string cardType = "VISA")
        {
            service.Add(new DuePayment
            {
                MerchantId = merchantId,
                DueDate = dueDate.Date,
                TransactionId = transactionId,
                ResponsiblePartyId = responsiblePartyId,
                Amount = amount,
                ApprovedAmount = approvedAmount,
                CardType = cardType
            });
        }

        public void Dispose()
        {
            try
            {
                host.Close();
            }
            catch (Exception)
            {
                host.Abort();
            }
        }

        [ServiceContract(Namespace = "http://tempuri.org/", Name = "IService1")]
        public interface IService1
        {
            [OperationContract]
            TransactionQryResponse Transaction_Query(string userName, string password, string query);

            [OperationContract]
            RecurringScheduleQryResponse RecurringSchedule_Query(string userName, string password, string query);
        }

        [DataContract(Name = "api_TransactionQryResponse", Namespace = ContractNamespace)]
        public class TransactionQryResponse
        {
            [DataMember]
            public int NumRecords { get; set; }

            [DataMember]
            public Transaction[] Transactions { get; set; }
        }

        [DataContract(Name = "api_Transaction", Namespace = ContractNamespace)]
        public class Transaction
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

        [DataContract(Name = "api_RecurringScheduleQryResponse", Namespace = ContractNamespace)]
        public class RecurringScheduleQryResponse
        {
            [DataMember]
            public int NumRecords { get; set; }

            [DataMember]
            public RecurringSchedule[] Schedule { get; set; }
        }

        [DataContract(Name = "api_RecurringSchedule", Namespace = ContractNamespace)]
        public class RecurringSchedule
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

        private sealed class DuePayment
        {
            public int MerchantId;
            public DateTime DueDate;
            public int ConsentId;
            public int ScheduleId;
            public int TransactionId;
            public string ResponsiblePartyId;
            public decimal Amount;
            public decimal? ApprovedAmount;
            public string CardType;

            public bool IsPartialApproval => ApprovedAmount.HasValue && ApprovedAmount.Value < Amount;
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private sealed class Service : IService1
        {
            private readonly List<DuePayment> payments = new List<DuePayment>();

            public void Add(DuePayment payment)
            {
                lock (payments)
                {
                    payment.ConsentId = 1000 + payments.Count;
                    payment.ScheduleId = 2000 + payments.Count;
                    payments.Add(payment);
                }
            }

            /// <summary>Field H is the transaction id.</summary>
            public TransactionQryResponse Transaction_Query(string userName, string password, string query)
            {
                Transaction[] found = Find(query, (payment, field) => field == "H" ? Number(payment.TransactionId) : null)
                    .Select(payment => new Transaction
                    {
                        ID = payment.TransactionId,
                        ConsentID = payment.ConsentId,
                        AMOUNT = payment.Amount,
                        IsPartialApproval = payment.IsPartialApproval,
                        PartialAuthApproved = payment.IsPartialApproval ? payment.ApprovedAmount.Value : 0m,
                        CARD_TYPE = payment.CardType
                    })
                    .ToArray();
                return new TransactionQryResponse { NumRecords = found.Length, Transactions = found };
            }

            /// <summary>
            /// Fields: E the merchant, B the schedule kind (2 = recurring), H the payment state
            /// (3 = charged), C the due date (MM/dd/yyyy).
            /// </summary>
            public RecurringScheduleQryResponse RecurringSchedule_Query(string userName, string password, string query)
            {
                RecurringSchedule[] found = Find(query, ScheduleField)
                    .Select(payment => new RecurringSchedule
                    {
                        MerchID = payment.MerchantId,
                        ConsentID = payment.ConsentId,
                        ID = payment.ScheduleId,
                        RPGUID = payment.ResponsiblePartyId,
                        TxID = payment.TransactionId,
                        PaymentAmt = payment.Amount
                    })
                    .ToArray();
                return new RecurringScheduleQryResponse { NumRecords = found.Length, Schedule = found };
            }

            private static string ScheduleField(DuePayment payment, string field)
            {
                switch (field)
                {
                    case "E":
                        return Number(payment.MerchantId);
                    case "B":
                        return "2";
                    case "H":
                        return "3";
                    case "C":
                        return payment.DueDate.ToString("MMddyyyy", CultureInfo.InvariantCulture);
                    default:
                        return null;
                }
            }

            private static string Number(int value)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>The payments whose fields match every clause of query (none for a malformed query).</summary>
            private List<DuePayment> Find(string query, Func<DuePayment, string, string> fieldOf)
            {
                var clauses = new List<KeyValuePair<string, string>>();
                foreach (string part in (query ?? string.Empty).Split(new[] { "&&" }, StringSplitOptions.None))
                {
                    Match clause = Regex.Match(part.Trim(), @"^\(\s*([A-Za-z]+)\s*=\s*'?([^']*?)'?\s*\)$");
                    if (!clause.Success)
                    {
                        return new List<DuePayment>();
                    }
                    string field = clause.Groups[1].Value.ToUpperInvariant();
                    string value = clause.Groups[2].Value.Trim();
                    // A date is compared by its digits, whatever separators the caller's culture wrote.
                    clauses.Add(new KeyValuePair<string, string>(field, field == "C" ? Regex.Replace(value, @"\D", string.Empty) : value));
                }
                lock (payments)
                {
                    return payments
                        .Where(payment => clauses.All(c => string.Equals(fieldOf(payment, c.Key), c.Value, StringComparison.OrdinalIgnoreCase)))
                        .ToList();
                }
            }
        }
    }
}
