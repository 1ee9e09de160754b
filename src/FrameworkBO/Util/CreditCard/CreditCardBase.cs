using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Reporting;
using cyviRix.Framework.Util;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.CardProc;
using Neo.Core;

namespace FrameworkBO.Util.CreditCard
{
    /// <summary>
    /// Base of the credit card service methods. A method is called by class and method name with
    /// its request as XML: the request is an XML-serialized "&lt;method&gt;RequestType" and the
    /// response a "&lt;method&gt;ResponseType", both in the namespace of the class. The practice's
    /// card gateway settings are product parameters: CreditCardProcessingEnabled,
    /// CreditCardMerchantId, CreditCardServiceUrl, CreditCardServiceUserName and
    /// CreditCardServicePassword. Errors are collected during the call and written to the
    /// CreditCardServiceCallHistory table by <see cref="LogErrorToDb"/>.
    /// </summary>
    public abstract class CreditCardBase
    {
        private const string ProcessingEnabledParameter = "CreditCardProcessingEnabled";
        private const string MerchantIdParameter = "CreditCardMerchantId";
        private const string ServiceUrlParameter = "CreditCardServiceUrl";
        private const string UserNameParameter = "CreditCardServiceUserName";
        private const string PasswordParameter = "CreditCardServicePassword";

        private readonly List<string> _errors = new List<string>();
        private readonly IDBContext _dbContext;
        private readonly string _className;
        private readonly string _methodName;
        private readonly string _serviceUrl;
        private readonly string _userName;
        private readonly string _password;
        private int _errorsLogged;

        /// <summary>
        /// A method with no request and no database: processing is off.
        /// </summary>
        protected CreditCardBase()
        {
        }

        /// <summary>
        /// Reads the request (null when requestMessage is empty or the method has no request type)
        /// and the practice's gateway settings, and makes the empty response. A request that is not
        /// the method's request XML throws InvalidOperationException.
        /// </summary>
        protected CreditCardBase(string className, string methodName, string requestMessage, IDBContext idbContext)
        {
            _className = className;
            _methodName = methodName;
            _dbContext = idbContext;
            DBObjectContext = idbContext.GetObjectContext(className + "." + methodName, true);

            Type requestType = GetType().Assembly.GetType(GetType().Namespace + "." + methodName + "RequestType");
            Type responseType = GetType().Assembly.GetType(GetType().Namespace + "." + methodName + "ResponseType");
            if (requestType != null && !string.IsNullOrWhiteSpace(requestMessage))
            {
                using (var reader = new StringReader(requestMessage))
                {
                    InputArguments = new XmlSerializer(requestType).Deserialize(reader);
                }
            }
            if (responseType != null)
            {
                OutputArguments = Activator.CreateInstance(responseType);
            }

            var parameters = new ListProductParameterFactory(DBObjectContext);
            IsCreditCardProcessingEnabled = ListProductParameter.GetParameterValue<bool>(DBObjectContext, ProcessingEnabledParameter);
            ListProductParameter merchantId = parameters.FindFirst("ParameterName = {0}", MerchantIdParameter);
            CreditCardMerchantId = merchantId == null ? 0 : merchantId.IntegerValue;
            _serviceUrl = ListProductParameter.GetParameterValue<string>(DBObjectContext, ServiceUrlParameter);
            _userName = ListProductParameter.GetParameterValue<string>(DBObjectContext, UserNameParameter);
            _password = ListProductParameter.GetParameterValue<string>(DBObjectContext, PasswordParameter);
            IsAuthenticationError = IsCreditCardProcessingEnabled && (string.IsNullOrEmpty(_userName) || string.IsNullOrEmpty(_password));
        }

        /// <summary>
        /// The request of the method.
        /// </summary>
        protected object InputArguments { get; }

        /// <summary>
        /// The response of the method, filled in by it.
        /// </summary>
        protected object OutputArguments { get; }

        /// <summary>
        /// The context the method works in; the method saves it.
        /// </summary>
        protected ObjectContext DBObjectContext { get; }

        /// <summary>
        /// The practice's merchant id at the card gateway; 0 when none is set.
        /// </summary>
        protected int CreditCardMerchantId { get; }

        protected bool IsCreditCardProcessingEnabled { get; }

        /// <summary>
        /// True when processing is enabled but the gateway user name or password is missing, so the
        /// gateway cannot be signed in to.
        /// </summary>
        protected bool IsAuthenticationError { get; }

        /// <summary>
        /// The response as XML; empty when the method has no response type.
        /// </summary>
        public string ResponseMessage
        {
            get
            {
                if (OutputArguments == null)
                {
                    return string.Empty;
                }
                using (var writer = new StringWriter(CultureInfo.InvariantCulture))
                {
                    new XmlSerializer(OutputArguments.GetType()).Serialize(writer, OutputArguments);
                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Runs a gateway call with query, signing in with userName and password (null: the
        /// practice's). Returns the gateway's response, or null, with the error recorded, when no
        /// gateway address is set or the call fails.
        /// </summary>
        protected object CallServiceEndPoint(CreditCardServiceCall serviceCall, string query, string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(_serviceUrl))
            {
                UpdateErrorObject(string.Format("{0}: no credit card service address is set (product parameter {1}).", serviceCall, ServiceUrlParameter));
                return null;
            }

            var factory = new ChannelFactory<IService1>(new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 }, new EndpointAddress(_serviceUrl));
            try
            {
                IService1 client = factory.CreateChannel();
                object response = serviceCall == CreditCardServiceCall.cardClient_Transaction_Query
                    ? (object)client.Transaction_Query(userName ?? _userName, password ?? _password, query)
                    : client.RecurringSchedule_Query(userName ?? _userName, password ?? _password, query);
                ((IClientChannel)client).Close();
                factory.Close();
                return response;
            }
            catch (Exception ex)
            {
                factory.Abort();
                Logging.LogError(Logging.MyLogger, string.Format("The credit card service call {0} failed.", serviceCall), ex);
                UpdateErrorObject(string.Format("{0} failed: {1}", serviceCall, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// True when the gateway answered the call.
        /// </summary>
        protected bool IsCreditCardServiceCallSuccessful(object response)
        {
            return response != null;
        }

        /// <summary>
        /// Records an error of this call.
        /// </summary>
        protected void UpdateErrorObject(string message)
        {
            _errors.Add(message);
        }

        /// <summary>
        /// True when an error has been recorded.
        /// </summary>
        protected bool IsCreditCardError()
        {
            return _errors.Count > 0;
        }

        /// <summary>
        /// Logs the exception and records its message as an error.
        /// </summary>
        protected void LogError(Exception exception)
        {
            Logging.LogException(Logging.MyLogger, string.Format("The credit card service method {0}.{1} failed.", _className, _methodName), exception);
            UpdateErrorObject(exception.Message);
        }

        /// <summary>
        /// Writes the errors recorded since the last call as one CreditCardServiceCallHistory row,
        /// saved in a context of its own so that it does not depend on the method's work. Without a
        /// database the errors are only logged.
        /// </summary>
        protected void LogErrorToDb()
        {
            if (_errorsLogged == _errors.Count)
            {
                return;
            }
            string errorMessage = string.Join(Environment.NewLine, _errors.GetRange(_errorsLogged, _errors.Count - _errorsLogged));
            _errorsLogged = _errors.Count;
            if (_dbContext == null)
            {
                Logging.LogError(Logging.MyLogger, errorMessage);
                return;
            }

            using (ObjectContext context = _dbContext.GetObjectContext("CreditCardServiceCallHistory", true))
            {
                CreditCardServiceCallHistory history = new CreditCardServiceCallHistoryFactory(context).CreateObject(Guid.NewGuid());
                history.CallDate = DateTime.Now;
                history.ClassName = _className;
                history.MethodName = _methodName;
                history.ErrorMessage = errorMessage;
                context.SaveChanges(true, 30);
            }
        }

        /// <summary>
        /// Posts a payment from the payer (an account responsible party or a corporation) into
        /// arBatch in <see cref="DBObjectContext"/>, dated today. Returns the payment's uid, or
        /// Guid.Empty, with the reason in wfLog, when there is no batch or no such payer.
        /// </summary>
        protected Guid ApplyPaymentToDralano(Guid accountResponsiblePartyUid, decimal amount, string reference, string description, Guid paymentTypeUid, WorkflowLog wfLog, ARBatch arBatch, string cardType)
        {
            if (arBatch == null)
            {
                wfLog.Add("The payment was not applied: there is no AR batch.");
                return Guid.Empty;
            }

            Guid responsiblePartyUid;
            Guid corporationUid;
            CheckUid(accountResponsiblePartyUid, out responsiblePartyUid, out corporationUid);
            if (responsiblePartyUid == Guid.Empty && corporationUid == Guid.Empty)
            {
                wfLog.Add(string.Format("The payment was not applied: {0} is neither an account responsible party nor a corporation.", accountResponsiblePartyUid));
                return Guid.Empty;
            }

            Payment payment = new PaymentFactory(DBObjectContext).CreateObject(Guid.NewGuid());
            payment.ARBatchUid = arBatch.ARBatchUid;
            payment.AccountResponsiblePartyUid = responsiblePartyUid;
            payment.CorporationUid = corporationUid;
            payment.PaymentTypeUid = paymentTypeUid;
            payment.Amount = amount;
            payment.PaymentDate = DateTime.Today;
            payment.Reference = reference;
            payment.Description = description;
            payment.CardType = cardType;
            wfLog.Add(string.Format(CultureInfo.InvariantCulture, "Payment {0} of {1:0.00} applied to AR batch {2}.", payment.PaymentUid, amount, arBatch.Name));
            return payment.PaymentUid;
        }

        /// <summary>
        /// Records in <see cref="DBObjectContext"/> that the card transaction became the payment.
        /// </summary>
        protected void InsertDralanoCreditCardTransactionHistory(Guid accountResponsiblePartyUid, int creditCardTransactionId, DateTime transactionDate, bool isPartialPayment, decimal partialPaymentAmount, decimal scheduledPaymentAmount, string consentType, string merchantId, Guid paymentUid, CreditCardTransactionHistory.SourceOfPayments sourceOfPayment, WorkflowLog wfLog)
        {
            CreditCardTransactionHistory history = new CreditCardTransactionHistoryFactory(DBObjectContext).CreateObject(Guid.NewGuid());
            history.AccountResponsiblePartyUid = accountResponsiblePartyUid;
            history.CreditCardTransactionId = creditCardTransactionId;
            history.TransactionDate = transactionDate;
            history.IsPartialPayment = isPartialPayment;
            history.PartialPaymentAmount = partialPaymentAmount;
            history.ScheduledPaymentAmount = scheduledPaymentAmount;
            history.ConsentType = consentType;
            history.MerchantId = merchantId;
            history.PaymentUid = paymentUid;
            history.SourceOfPayment = (short)sourceOfPayment;
            wfLog.Add(string.Format("Credit card transaction {0} of merchant {1} recorded as payment {2}.", creditCardTransactionId, merchantId, paymentUid));
        }

        /// <summary>
        /// True when the merchant's card transaction has already been posted as a payment.
        /// </summary>
        protected bool DoesCreditCardTransactionHistoryRowExist(int merchantId, int creditCardTransactionId)
        {
            return new CreditCardTransactionHistoryFactory(DBObjectContext).FindFirst(
                "MerchantId = {0} AND CreditCardTransactionId = {1}", merchantId.ToString(CultureInfo.InvariantCulture), creditCardTransactionId) != null;
        }

        /// <summary>
        /// Gives uid back as accountResponsiblePartyUid when it is an account responsible party,
        /// else as corporationUid when it is a corporation; the other (or both) Guid.Empty.
        /// </summary>
        protected void CheckUid(Guid uid, out Guid accountResponsiblePartyUid, out Guid corporationUid)
        {
            accountResponsiblePartyUid = Guid.Empty;
            corporationUid = Guid.Empty;
            if (new AccountResponsiblePartyFactory(DBObjectContext).FindObject(uid) != null)
            {
                accountResponsiblePartyUid = uid;
            }
            else if (new CorporationFactory(DBObjectContext).FindObject(uid) != null)
            {
                corporationUid = uid;
            }
        }
    }
}
