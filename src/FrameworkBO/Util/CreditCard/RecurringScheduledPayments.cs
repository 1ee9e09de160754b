/*
 * Runs a job that takes the recurring credit card payments scheduled for one date and posts them
 * as deposits into an AR batch. The job is one public entry point that calls private helpers in
 * order. It first queries the card service for the day's schedules, then looks up each unapplied
 * transaction's authorized amount, then gets or creates a single AR batch, and then applies each
 * eligible payment and records it in the transaction history. All steps write to one shared
 * workflow log tree, which is saved as an audit record at the end along with counters in the
 * response.
 */
using cyviRix.Framework.Reporting;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.CardProc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FrameworkBO.Util.CreditCard
{
    /// <summary>
    /// Uses the input/output arguments, service-call helpers, error tracking and database context
    /// supplied by CreditCardBase; none of these are defined in this class.
    /// </summary>
    public class RecurringScheduledPayments : CreditCardBase
    {

        #region Constructors

        public RecurringScheduledPayments()
            : base()
        {
        }

        /// <summary>
        /// Passes every argument to the base constructor unchanged, so the base class builds the
        /// request context that InputArguments and OutputArguments later expose.
        /// </summary>
        public RecurringScheduledPayments(string className, string methodName, string requestMessage, cyviRix.Framework.Interfaces.IDBContext idbContext)
            : base(className, methodName, requestMessage, idbContext) { }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the base response message whether the job succeeds, is disabled, or throws.
        /// Callers read the outcome from the response object's counters, HasErrors and audit log id
        /// rather than from an exception.
        /// </summary>
        public string RecurringScheduledPaymentsJob()
        {
            try
            {
                // Both casts throw if the base holds other argument types; the outer catch then
                // logs the error and the response keeps the empty-Guid audit id set just below.
                RecurringScheduledPaymentsJobRequestType reqRecurringScheduledPaymentsType = (RecurringScheduledPaymentsJobRequestType)this.InputArguments;
                RecurringScheduledPaymentsJobResponseType resRecurringScheduledPaymentsType = (RecurringScheduledPaymentsJobResponseType)this.OutputArguments;

                // numPayments comes from the service's record count. The other three counters are
                // raised only in the second loop, so with an unavailable service or a batch
                // failure they stay zero.
                int numPayments = 0;
                int numPaymentsAppliedToPrm = 0;
                int numPaymentsAlreadyAppliedToPrm = 0;
                int numPaymentsWithoutAccountResponsibleParty = 0;
                bool hasErrors = false;

                // Initialize auditWorkflowLogUid as an empty Guid
                resRecurringScheduledPaymentsType.AuditWorkflowLogUid = Guid.Empty.ToString();

                // WorkflowLog
                WorkflowLog wfLog = WorkflowLog.Create("RecurringScheduledPaymentsJob", 2);
                wfLog.Add(string.Format("DateTime : {0}", System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt")));
                wfLog.Add(string.Format("MerchId : {0}", this.CreditCardMerchantId));                

                // Both flags come from the base class; if either check fails, no service query is
                // made and the job goes straight to the summary and audit steps.
                if (IsCreditCardProcessingEnabled == true && IsAuthenticationError == false)
                {
                    // Get scheduled payments (consents) for a specified date based on the response type
                    IList<RecurringScheduledPaymentTypeDto> recurringSchedulePayments = GetScheduledPayments(reqRecurringScheduledPaymentsType.Date, wfLog, out numPayments);

                    // Zero can mean either no schedules for the date or a failed service call,
                    // because GetScheduledPayments leaves numPayments at zero in both cases.
                    if (numPayments > 0)
                    {
                        // Get the actual payment amount; some payments will be partial payments so we have to check
                        foreach (RecurringScheduledPaymentTypeDto scheduledPayment in recurringSchedulePayments)
                        {
                            // This first pass must finish before the second loop, because the
                            // second loop decides between applying and flagging an error from
                            // ActualPaymentAmount and IsPartialPayment, which are set here.
                            if (scheduledPayment.HasPaymentBeenAppliedToPrm is false)
                            {
                                // Only unapplied payments are queried for their amount. Payments
                                // already applied keep the default ActualPaymentAmount, which is
                                // safe because they are counted and skipped below. If the lookup
                                // fails or does not return exactly one record, ActualPaymentAmount
                                // stays zero and IsPartialPayment stays false, and the payment
                                // is not applied later.
                                GetPaymentAmountFromTransaction(scheduledPayment, wfLog);
                            }
                        }

                        // Get an ARBatch object; we need to create an AR Batch
                        ARBatch arBatch = GetARBatch(recurringSchedulePayments, reqRecurringScheduledPaymentsType.DefaultBatchUserUid, wfLog, out hasErrors);

                        // If GetARBatch could not obtain a batch, no payment is applied at all;
                        // the job still logs its counters and writes the audit record with
                        // HasErrors true.
                        if (hasErrors == false)
                        {
                            // For each scheduled payment / consent, do the following
                            foreach (RecurringScheduledPaymentTypeDto scheduledPayment in recurringSchedulePayments)
                            {
                                // WorkflowLog
                                string wfDescriptionForPayment = string.Format("Processing recurring credit card Transaction Id {0}, Consent Id {1}, Schedule Id {2}, Account Responsible Party Id {3}, Card Type {4}", scheduledPayment.CreditCardTransactionId, scheduledPayment.ConsentId, scheduledPayment.ScheduleId, scheduledPayment.AccountResponsiblePartyUid, string.IsNullOrEmpty(scheduledPayment.CardType) ? "No card type" : scheduledPayment.CardType);
                                // Each payment gets its own child node under the job log, so its
                                // messages are grouped in the audit record.
                                WorkflowLog wfLogForPayment = WorkflowLog.Create(wfDescriptionForPayment, wfLog);

                                // Determine if the payment has already been applied
                                if (scheduledPayment.HasPaymentBeenAppliedToPrm is true)
                                {
                                    wfLogForPayment.Add("Payment has already been applied to Prm.");
                                    // Already-applied payments are only counted; nothing is posted
                                    // again for them.
                                    numPaymentsAlreadyAppliedToPrm++;
                                }
                                else
                                {
                                    // Verify we have a valid account resp party uid
                                    if (scheduledPayment.AccountResponsiblePartyUid == Guid.Empty)
                                    {
                                        wfLogForPayment.Add("Invalid account responsible party id.  Id is not defined for this credit card payment.");
                                        // An empty Guid here comes from GetScheduledPayments,
                                        // which substitutes Guid.Empty when the schedule carries
                                        // no responsible party id.
                                        numPaymentsWithoutAccountResponsibleParty++;
                                    }
                                    else if (scheduledPayment.ValidAccountResponsiblePartyId is false)
                                    {
                                        wfLogForPayment.Add("Invalid account responsible party id.  Id was not found in the AccountResponsibleParty or Corporation db tables.");
                                        // This branch covers ids that are present but that
                                        // IsValidAccountResponsibleParty could not match. Such
                                        // payments are counted with the empty-id ones under a
                                        // single counter.
                                        numPaymentsWithoutAccountResponsibleParty++;
                                    }
                                    else if (scheduledPayment.ActualPaymentAmount == decimal.Zero)
                                    {
                                        // A zero amount is treated as an error but goes into none
                                        // of the counters. For example, 5 schedules with 1 already
                                        // applied, 1 without a party, 1 at zero amount and 2
                                        // applied report 5, 1, 1 and 2.
                                        wfLogForPayment.Add("Payment amount could not be determined from the transaction.  Payment was not applied.");
                                        hasErrors = true;
                                    }
                                    else
                                    {
                                        // ApplyPaymentToDralano always receives
                                        // ActualPaymentAmount, which is PartialAuthApproved for
                                        // partial approvals. The scheduled amount only shows up in
                                        // this log message and in the history row.
                                        if (scheduledPayment.IsPartialPayment is true)
                                        {
                                            // WorkflowLog
                                            string strPartialPmtMessage = string.Format("Partial payment was made.  Scheduled payment is {0}.  Actual authorized payment is {1}.", scheduledPayment.ScheduledPaymentAmount, scheduledPayment.ActualPaymentAmount);
                                            wfLogForPayment.Add(strPartialPmtMessage);
                                        }

                                        // Call ApplyPaymentToDralano method
                                        Guid paymentUid = ApplyPaymentToDralano(scheduledPayment.AccountResponsiblePartyUid, scheduledPayment.ActualPaymentAmount, scheduledPayment.CreditCardTransactionId.ToString(), "Deposit submitted by apply recurring scheduled payments to Prm job.", new Guid("95145AD5-0373-4CDD-90D5-7E3601C83680"), wfLogForPayment, arBatch, scheduledPayment.CardType);

                                        // If paymentUid is not empty, record the results in the credit card transaction history and update the counters for number of payments applied to Prm
                                        if (paymentUid != Guid.Empty)
                                        {
                                            // The history row is keyed by the same merchant id and
                                            // transaction id that
                                            // DoesCreditCardTransactionHistoryRowExist checks. On
                                            // a later run that check marks the payment as already
                                            // applied, so it is not posted twice. A partial
                                            // payment stores its actual amount here; a full
                                            // payment stores zero in that argument.
                                            InsertDralanoCreditCardTransactionHistory(scheduledPayment.AccountResponsiblePartyUid, scheduledPayment.CreditCardTransactionId, reqRecurringScheduledPaymentsType.Date, scheduledPayment.IsPartialPayment, (scheduledPayment.IsPartialPayment is true) ? scheduledPayment.ActualPaymentAmount : decimal.Zero, scheduledPayment.ScheduledPaymentAmount, scheduledPayment.ConsentType, scheduledPayment.MerchId.ToString(), paymentUid, CreditCardTransactionHistory.SourceOfPayments.RecurringScheduledPaymentsJob, wfLogForPayment);
                                            numPaymentsAppliedToPrm++;
                                        }
                                        else
                                        {
                                            // A Guid.Empty from ApplyPaymentToDralano means the
                                            // deposit was not created. The payment is not counted
                                            // as applied and gets no history row.
                                            hasErrors = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No payments returned in response
                        wfLog.Add(string.Format("No recurring payments were returned for {0}.", reqRecurringScheduledPaymentsType.Date.ToString("MM/dd/yyyy")));
                    }
                }
                else
                {
                    // The authentication error takes priority in the message when processing is
                    // also disabled.
                    if (IsAuthenticationError is true)
                    {
                        wfLog.Add("Credit Card service is not available because of an authentication error.");
                    }
                    else
                    {
                        wfLog.Add("Credit Card processing is not enabled.  The Credit Card processing service can be configured from Practice Settings/Credit Card tab.");
                    }
                    // Records the failure in the base error object, which this method may then see
                    // through IsCreditCardError just below.
                    UpdateErrorObject("Credit card service is either disabled or an authentication error has occurred.");
                }

                // Add additional messages to Workflow log
                if (IsCreditCardError())
                {
                    // This check runs on every path that reaches it, so service failures raised
                    // inside the helpers also end up in the database error log and set HasErrors.
                    LogErrorToDb();
                    hasErrors = true;
                    wfLog.Add("The credit card servce was not able to successfully perform your request. Please view the service call history from Practice Settings/Credit Card tab for more information.");
                }

                // The first four summary lines match the response fields set below. The
                // responsible-party counter appears only in the log and is not copied to the
                // response.
                wfLog.Add(string.Format("Number of recurring payments to process : {0}", numPayments));
                wfLog.Add(string.Format("Number of recurring payments applied to Prm : {0}", numPaymentsAppliedToPrm));
                wfLog.Add(string.Format("Number of recurring payments already applied to Prm : {0}", numPaymentsAlreadyAppliedToPrm));
                wfLog.Add(string.Format("Number of recurring payments without an account responsible party : {0}", numPaymentsWithoutAccountResponsibleParty));
                wfLog.Add(string.Format("Does batch contain errors : {0}", hasErrors));

                // Audit the action into the database, flush the audit log to prm
                var args = new WorkflowAuditWriteArgs()
                {
                    WorkflowDescription = "ApplyRecurringPaymentsToPrm",
                    WorkflowLog = wfLog
                };
                // The returned id is the one written to the response, linking the caller's result
                // to this log tree.
                Guid auditWorkflowLogUid = AuditWorkflowLog.WriteWorkflowAuditWithSafeSave(DBObjectContext, args);

                // Commits the audit record together with any batch, payment and history changes
                // tracked by the shared DBObjectContext during the run.
                DBObjectContext.SaveChanges(true, 30);

                // Update the response object
                resRecurringScheduledPaymentsType.HasErrors = hasErrors;
                // These fields are set only if every step above finished without throwing; after
                // an exception the response keeps whatever values it had before.
                resRecurringScheduledPaymentsType.NumPayments = numPayments;
                resRecurringScheduledPaymentsType.NumPaymentsAlreadyAppliedToPrm = numPaymentsAlreadyAppliedToPrm;
                resRecurringScheduledPaymentsType.NumPaymentsAppliedToPrm = numPaymentsAppliedToPrm;
                resRecurringScheduledPaymentsType.AuditWorkflowLogUid = auditWorkflowLogUid.ToString();
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so callers never see it. The audit
                // record and SaveChanges are skipped in that case.
                LogError(ex);
                LogErrorToDb();
            }

            return base.ResponseMessage;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null with hasErrors false when no payment needs a batch. That is safe because
        /// the second loop calls ApplyPaymentToDralano only for unapplied payments with a non-empty
        /// party id, which are exactly the ones that cause a batch to be requested here.
        /// </summary>
        private ARBatch GetARBatch(IList<RecurringScheduledPaymentTypeDto> recurringSchedulePayments, string defaultBatchUserId, WorkflowLog wfLog, out bool hasErrors)
        {
            // Determine if the call needs to create a new batch.  If there is at least one payment and one account resp party id, then create a new batch
            ARBatch arBatch = null;
            hasErrors = false;

            // The filter is looser than the apply step: a payment whose party id is present but
            // unmatched, or whose amount is zero, still causes a batch to be requested even though
            // nothing may be posted to it.
            if (recurringSchedulePayments.Where(recurringScheduledPayment => recurringScheduledPayment.HasPaymentBeenAppliedToPrm is false).Where(recurringScheduledPayment => recurringScheduledPayment.AccountResponsiblePartyUid != Guid.Empty).Any())
            {
                // Create a new batch
                bool hasValidationMessages = false;
                // The default batch user id must be a Guid string; a malformed value throws here
                // and is handled by the job's outer catch. The nested name provider supplies the
                // name for any batch created through this call.
                arBatch = ARBatch.GetValidARBatch(new Guid(defaultBatchUserId), DBObjectContext, null, out hasValidationMessages, true, wfLog, new RecurringScheduledPaymentsBatchNameProvider());
                if (arBatch == null)
                {
                    // A null result is the only failure signal this method reports; any validation
                    // messages are left in the workflow log by GetValidARBatch.
                    hasErrors = true;
                }
            }

            return arBatch;
        }

        /// <summary>
        /// Changes the given DTO in place and returns nothing. Callers learn the result from
        /// ActualPaymentAmount, IsPartialPayment and CardType.
        /// </summary>
        private void GetPaymentAmountFromTransaction(RecurringScheduledPaymentTypeDto scheduledPayment, WorkflowLog wfLog)
        {
            // WorkflowLog
            string wfDescription = string.Format("Get Payment Amount for Transaction Id {0} and Consent Id {1}", scheduledPayment.CreditCardTransactionId, scheduledPayment.ConsentId);
            WorkflowLog wfNode = WorkflowLog.Create(wfDescription, wfLog);

            // Set the payment amount to zero for defaults, since we call a web service to get the actual payment amount
            scheduledPayment.ActualPaymentAmount = decimal.Zero;
            // Resetting first means a failed call, a non-success response, or a record count other
            // than one leaves the DTO at zero and not partial, which the job treats as "amount
            // could not be determined".
            scheduledPayment.IsPartialPayment = false;

            // Build the payload
            StringBuilder sbCardProcIdQryReq = new StringBuilder();
            // The filter holds only the transaction id, so the service is expected to return that
            // single transaction.
            sbCardProcIdQryReq.AppendFormat("(H={0})", scheduledPayment.CreditCardTransactionId);

            // WorkflowLog
            wfNode.Add(string.Format("Transaction Query : {0}", sbCardProcIdQryReq.ToString()));

            // The `as` cast yields null if the service returns another response type; the null
            // check below handles that.
            FrameworkBO.CardProc.api_TransactionQryResponse tranQryResponse = CallServiceEndPoint(CreditCardServiceCall.cardClient_Transaction_Query, sbCardProcIdQryReq.ToString(), null, null) as FrameworkBO.CardProc.api_TransactionQryResponse;

            // Determine if the call succeeded
            if (IsCreditCardServiceCallSuccessful(tranQryResponse) == true)
            {
                // Exactly one record is required; zero or several matches leave the defaults in
                // place, with no log line saying why.
                if (tranQryResponse != null && tranQryResponse.NumRecords == 1)
                {
                    api_Transaction apiTransaction = tranQryResponse.Transactions[0];

                    // WorkflowLog
                    wfNode.Add(string.Format("Transaction Id : {0}", apiTransaction.ID.ToString()));
                    wfNode.Add(string.Format("Consent Id : {0}", apiTransaction.ConsentID.ToString()));
                    wfNode.Add(string.Format("Amount : {0}", apiTransaction.AMOUNT.ToString()));
                    wfNode.Add(string.Format("IsPartialApproval : {0}", apiTransaction.IsPartialApproval.ToString()));
                    wfNode.Add(string.Format("PartialAuthApproved : {0}", apiTransaction.PartialAuthApproved.ToString()));
                    wfNode.Add(string.Format("CardType : {0}", apiTransaction.CARD_TYPE));

                    // On a partial approval the approved amount replaces the full amount. For
                    // example, a 100.00 charge approved for 60.00 gives ActualPaymentAmount 60.00
                    // and IsPartialPayment true.
                    if (apiTransaction.IsPartialApproval is true)
                    {
                        scheduledPayment.ActualPaymentAmount =  apiTransaction.PartialAuthApproved;
                        scheduledPayment.IsPartialPayment = true;
                    }
                    else
                    {
                        scheduledPayment.ActualPaymentAmount = apiTransaction.AMOUNT;
                    }

                    // Save the card type
                    scheduledPayment.CardType = apiTransaction.CARD_TYPE;
                }
            }
        }

        /// <summary>
        /// Gets the scheduled payments or consents for a specified date.  
        /// </summary>
        /// <param name="dueDate">Represents the date for which the payment(s) / consent(s) are due.</param>
        /// <param name="wfLog"></param>
        /// <param name="numPayments">Indicates the number of payments returned in the card proc request</param>
        /// <returns>An IList of RecurringScheduledPaymentTypeDto containing the scheduled payment details</returns>
        private IList<RecurringScheduledPaymentTypeDto> GetScheduledPayments(DateTime dueDate, WorkflowLog wfLog, out int numPayments)
        {
            // WorkflowLog
            string wfDescription = string.Format("GetScheduledPayments"); ;
            // All query and per-schedule log lines are grouped under this child node of the job
            // log.
            WorkflowLog wfNode = WorkflowLog.Create(wfDescription, wfLog);
            wfNode.Add(string.Format("Due Date : {0}", dueDate.ToString("MM/dd/yyyy")));

            // An empty list, never null, is returned when the call fails or finds nothing, so
            // callers can enumerate it safely.
            List<RecurringScheduledPaymentTypeDto> paymentsToReturn = new List<RecurringScheduledPaymentTypeDto>();
            numPayments = 0;

            // Build the payload
            StringBuilder sbCardProcIdQryReq = new StringBuilder();
            // The query combines the configured merchant id and the due date with fixed filter
            // clauses joined by "&&". The date is written as MM/dd/yyyy inside single quotes.
            sbCardProcIdQryReq.AppendFormat("(E={0})", CreditCardMerchantId);
            sbCardProcIdQryReq.AppendFormat("&&(B=2)");
            sbCardProcIdQryReq.AppendFormat("&&(H=3)");
            sbCardProcIdQryReq.AppendFormat("&&(C='{0}')", dueDate.ToString("MM/dd/yyyy"));

            // WorkflowLog
            wfNode.Add(string.Format("Scheduled Payment Query : {0}", sbCardProcIdQryReq.ToString()));

            // The `as` cast returns null for an unexpected response type, which the success and
            // null checks below cover.
            FrameworkBO.CardProc.api_RecurringScheduleQryResponse qryRecurringSchedPmntResponse = CallServiceEndPoint(CreditCardServiceCall.cardClient_ApplyRecurringSchedulePayments, sbCardProcIdQryReq.ToString(), null, null) as FrameworkBO.CardProc.api_RecurringScheduleQryResponse;

            // Build the result set
            if (IsCreditCardServiceCallSuccessful(qryRecurringSchedPmntResponse) == true)
            {
                // Check that there is at least one payment in the payload
                if (qryRecurringSchedPmntResponse != null && qryRecurringSchedPmntResponse.NumRecords > 0)
                {
                    // numPayments takes the service's reported count, not the length of the
                    // Schedule list built below, so the two can differ if the service reports them
                    // inconsistently.
                    numPayments = qryRecurringSchedPmntResponse.NumRecords;

                    // Every schedule triggers two extra lookups while its DTO is built: a history
                    // check that sets HasPaymentBeenAppliedToPrm and a party check that sets
                    // ValidAccountResponsiblePartyId. CardType starts empty and is filled in later
                    // by GetPaymentAmountFromTransaction.
                    paymentsToReturn.AddRange(qryRecurringSchedPmntResponse.Schedule.Select(schedule => new RecurringScheduledPaymentTypeDto()
                    {
                        MerchId = schedule.MerchID,
                        ConsentId = schedule.ConsentID,
                        ScheduleId = schedule.ID,
                        AccountResponsiblePartyUid = !string.IsNullOrEmpty(schedule.RPGUID) ? new Guid(schedule.RPGUID) : Guid.Empty,
                        CreditCardTransactionId = schedule.TxID,
                        CreditCardTransactionDateTime = dueDate,
                        ScheduledPaymentAmount = schedule.PaymentAmt,
                        ConsentType = "Recurring",
                        HasPaymentBeenAppliedToPrm = DoesCreditCardTransactionHistoryRowExist(schedule.MerchID, schedule.TxID),
                        ValidAccountResponsiblePartyId = IsValidAccountResponsibleParty(schedule.RPGUID),
                        ApplicationSubmittingPayment = "ApplyRecurringPaymentsToPrm",
                        CardType = string.Empty
                    }));

                    // WorkflowLog
                    foreach (var scheduledPmntResponse in paymentsToReturn)
                    {
                        // Logs the DTO fields as built here, before amounts and card types are
                        // looked up, so the log shows what the service returned for the schedule.
                        string wfLogTxNodeDescription = string.Format("Scheduled Payment Response for TxID {0}", scheduledPmntResponse.CreditCardTransactionId);
                        WorkflowLog wfLogTxNode = WorkflowLog.Create(wfLogTxNodeDescription, wfNode);
                        wfLogTxNode.Add(string.Format("MerchId : {0}", scheduledPmntResponse.MerchId.ToString()));
                        wfLogTxNode.Add(string.Format("ConsentId : {0}", scheduledPmntResponse.ConsentId.ToString()));
                        wfLogTxNode.Add(string.Format("ScheduleId : {0}", scheduledPmntResponse.ScheduleId.ToString()));
                        wfLogTxNode.Add(string.Format("AccountResponsiblePartyUid : {0}", scheduledPmntResponse.AccountResponsiblePartyUid.ToString()));
                        wfLogTxNode.Add(string.Format("CreditCardTransactionId : {0}", scheduledPmntResponse.CreditCardTransactionId.ToString()));
                        wfLogTxNode.Add(string.Format("CreditCardTransactionDateTime : {0}", scheduledPmntResponse.CreditCardTransactionDateTime.ToString()));
                        wfLogTxNode.Add(string.Format("ScheduledPaymentAmount : {0}", scheduledPmntResponse.ScheduledPaymentAmount.ToString()));
                        wfLogTxNode.Add(string.Format("ConsentType : {0}", scheduledPmntResponse.ConsentType.ToString()));
                        wfLogTxNode.Add(string.Format("HasPaymentBeenAppliedToPrm : {0}", scheduledPmntResponse.HasPaymentBeenAppliedToPrm.ToString()));
                        wfLogTxNode.Add(string.Format("ValidAccountResponsiblePartyId : {0}", scheduledPmntResponse.ValidAccountResponsiblePartyId.ToString()));
                        wfLogTxNode.Add(string.Format("ApplicationSubmittingPayment : {0}", scheduledPmntResponse.ApplicationSubmittingPayment.ToString()));
                    }
                }
            }

            // WorkflowLog
            wfNode.Add(string.Format("Number of payments to process : {0}", numPayments.ToString()));

            return paymentsToReturn;
        }

        /// <summary>
        /// Accepts the raw string from the schedule. A blank or whitespace id is rejected without a
        /// lookup; a non-blank id that is not a Guid throws from the constructor below.
        /// </summary>
        private bool IsValidAccountResponsibleParty(string accountResponsiblePartyId)
        {
            if (string.IsNullOrWhiteSpace(accountResponsiblePartyId))
                return false;

            Guid accountResponsiblePartyUid = Guid.Empty;
            Guid corporationUid = Guid.Empty;

            // CheckUid fills at most one useful output per match. An id found as either an account
            // responsible party or a corporation counts as valid.
            CheckUid(new Guid(accountResponsiblePartyId), out accountResponsiblePartyUid, out corporationUid);

            // We found a valid account resp or a valid guarantor
            if ((accountResponsiblePartyUid != Guid.Empty) || (corporationUid != Guid.Empty))
                return true;

            // Reached when neither lookup matched, so the job counts the payment under "without an
            // account responsible party" instead of applying it.
            return false;
        }

        #endregion



        #region RecurringScheduledPaymentsBatchNameProvider

        /// <summary>
        /// Creates a month-based batch name. This is the name used when a new month-based batch is needed.
        /// This batch name provider helps us get a valid month-based batch.
        /// </summary>
        private class RecurringScheduledPaymentsBatchNameProvider : ARBatch.ArBatchNameProvider
        {
            /// <summary>
            /// Called when a batch is created through GetValidARBatch.
            /// </summary>
            public override string GetName(ARBatch arBatch)
            {
                // A null batch or unset GL date returns a fixed message string instead of
                // throwing, so a batch could end up with that text as its name.
                if (arBatch == null || arBatch.GLDate == default(DateTime?))
                {
                    return "Batch or GLDate invalid for name creation";
                }

                // The name is the GL date as an eight-digit yyyyMMdd stamp followed by a space and
                // "Scheduled Payments", so batches are named by their GL date.
                string batchName = string.Format("{0} {1}", arBatch.GLDate.ToString("yyyyMMdd"), "Scheduled Payments");

                return batchName;
            }
        }

        #endregion RecurringScheduledPaymentsBatchNameProvider

        #region RecurringScheduledPaymentTypeDto

        /// <summary>
        /// Carries one scheduled payment through the job. GetScheduledPayments creates it,
        /// GetPaymentAmountFromTransaction fills in the amount and card type, and
        /// RecurringScheduledPaymentsJob reads it to decide whether to apply it.
        /// </summary>
        protected class RecurringScheduledPaymentTypeDto
        {
            public int MerchId { get; set; }

            public int ConsentId { get; set; }

            public int ScheduleId { get; set; }

            /// <summary>
            /// Guid.Empty means the schedule had no responsible party id; the job counts such
            /// payments and skips them.
            /// </summary>
            public Guid AccountResponsiblePartyUid { get; set; }

            /// <summary>
            /// Set only from the lookup while the DTO is built; it is false for blank ids and for
            /// ids that match neither table.
            /// </summary>
            public bool ValidAccountResponsiblePartyId { get; set; }

            public int CreditCardTransactionId { get; set; }

            public DateTime CreditCardTransactionDateTime { get; set; }

            public decimal ScheduledPaymentAmount { get; set; }

            public string ConsentType { get; set; }

            /// <summary>
            /// True when a history row already exists for this merchant and transaction; such
            /// payments get no amount lookup and are never applied again.
            /// </summary>
            public bool HasPaymentBeenAppliedToPrm { get; set; }

            public string ApplicationSubmittingPayment { get; set; }

            // Actual amount of payment made; may be less than scheduled payment if card was declined due to insufficient funds
            public decimal ActualPaymentAmount { get; set; }

            // Indicates if the payment was a partial payment
            public bool IsPartialPayment { get; set; }

            // Card type associated to transaction
            public string CardType { get; set; }
        }

        #endregion RecurringScheduledPaymentTypeDto
    }
}
