/*
 * Checks how LicenseVerification, ProductConcurrentLicenseUseService and the
 * RecurringScheduledPayments job answer, each test on a fresh root from TestRoot.Create. Small
 * helpers seed rows by opening a named object context, creating objects and saving. The
 * registration and card tests also start stub servers and store those servers' URLs as product
 * parameters, so the code under test calls the stubs. RunJob builds the job's XML request, runs
 * the job and deserializes its XML reply, so the asserts can read counts and error flags.
 * LicenceSwitchTests changes a process-wide runtime context and restores it in finally, so its
 * collection turns off parallel runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using ApplicationServer;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Util;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.Util;
using FrameworkBO.Util.CreditCard;
using Neo.Core;
using Stubs.CardProc;
using Stubs.Registration;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Licence checks, concurrent licence seats, registration and the recurring scheduled card payments
    /// job, from the program's root. No licence is stored anywhere: the tests check the refusals.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// One product code shared by the licence count, seat registration and AddSeat, so all of
        /// them refer to the same product.
        /// </summary>
        private const string ProductCode = "550027";
        /// <summary>
        /// Stored by EnableCardProcessing and used when queuing payments at the gateway stub. A
        /// payment queued for MerchantId + 1 belongs to another merchant, and the job must not pick
        /// it up.
        /// </summary>
        private const int MerchantId = 1001;

        #region Licence validation and counts

        [Fact]
        public void ValidateDatabaseWithNoLicenceStoredAnswersNoLicenceAndTheReason()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                string result = root.GetInstance<LicenseVerification>().ValidateDatabase(root.DBContext, false);

                // An exact match: the no-licence marker, the reason and a trailing
                // Environment.NewLine, so a change to any part of it fails this test.
                Assert.Equal("<nolicense />The License Key is missing from the database" + Environment.NewLine, result);
            }
        }

        [Theory]
        [InlineData("", "<nolicense />The License Key in the database is blank")]
        [InlineData("not a licence <", "<nolicense />The License Key is not valid because of ")]
        public void ValidateDatabaseWithABlankOrMalformedLicenceAnswersNoLicenceAndTheReason(string storedLicence, string expectedStart)
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // A blank value and text that cannot be parsed give different reasons. Only the
                // start is compared, because the malformed case's message continues after "because
                // of ".
                StoreLicence(root.DBContext, storedLicence);

                string result = root.GetInstance<LicenseVerification>().ValidateDatabase(root.DBContext, true);

                Assert.StartsWith(expectedStart, result);
            }
        }

        [Fact]
        public void LicenceCountIsZeroWhenNoLicenceIsStored()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // With no licence stored, the count is 0 rather than an error.
                Assert.Equal(0, root.GetInstance<LicenseVerification>().GetLicenseCount(root.DBContext, ProductCode));
            }
        }

        [Fact]
        public void ProviderCountsCountActiveProvidersOfTheRoleWithAnActiveUserByLicenceAndFte()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid emr, emrPm;
                // The first provider is the base case. Each other row changes one thing: both EMR
                // and PM licences, an FTE of 1.0, an inactive user, no licence, another role, or
                // the patient role with PM and an FTE of 0.5. Nothing is written until the single
                // SaveChanges at the end.
                using (ObjectContext context = root.DBContext.GetObjectContext("providers", true))
                {
                    emr = AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, null, true);
                    emrPm = AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR | ProviderBase.ProviderLicenses.PM, null, true);
                    AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, 1.0m, true);
                    AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, null, false);
                    AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.None, null, true);
                    AddProvider(context, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.EMR, null, true);
                    AddProvider(context, ProviderBase.ProviderRoleIDs.Patient, ProviderBase.ProviderLicenses.PM, 0.5m, true);
                    context.SaveChanges();
                }
                LicenseVerification verification = root.GetInstance<LicenseVerification>();
                IDBContext db = root.DBContext;

                // For EMR in the Provider role, the test expects 2 with the flag false and 1 with
                // it true. Both calls pass Guid.Empty, so no provider is left out.
                Assert.Equal(2, verification.ProviderCounts(db, Guid.Empty, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR));
                // Passing a provider's uid leaves that provider out of the count, so the 2 above
                // drops to 1 when emr is excluded.
                Assert.Equal(1, verification.ProviderCounts(db, emr, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR));
                Assert.Equal(1, verification.ProviderCounts(db, Guid.Empty, true, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR));
                // emrPm is the only Provider-role row that holds PM. The PM count is therefore 1
                // when emr is excluded and 0 when emrPm itself is excluded.
                Assert.Equal(1, verification.ProviderCounts(db, emr, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM));
                Assert.Equal(0, verification.ProviderCounts(db, emrPm, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM));
                // Only one seeded row has no licence bits, and it is expected to be the single
                // match for None.
                Assert.Equal(1, verification.ProviderCounts(db, Guid.Empty, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.None));
                Assert.Equal(1, verification.ProviderCounts(db, Guid.Empty, false, ProviderBase.ProviderRoleIDs.Patient, ProviderBase.ProviderLicenses.Prm));
            }
        }

        [Fact]
        public void UserAssetCountsCountActiveUsersHoldingTheFeatureAndEpcsCountsEnrolledControlledSubstanceProviders()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid mobile, epcs;
                using (ObjectContext context = root.DBContext.GetObjectContext("users", true))
                {
                    // AddUser arguments are active, mobile licence and signature licence. Two
                    // active users hold the mobile licence, and a third holds both licences but is
                    // inactive.
                    mobile = AddUser(context, true, 1, 0);
                    AddUser(context, true, 1, 1);
                    AddUser(context, false, 1, 1);

                    // This provider has two directory entries that list ControlledSubstance plus
                    // an active enrolment. The second provider has the directory entry but no
                    // enrolment.
                    epcs = AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, null, true);
                    AddDirectoryEntry(context, epcs, "New,Refill,ControlledSubstance");
                    AddDirectoryEntry(context, epcs, "New,ControlledSubstance");
                    ProviderEPCS enrolment = new ProviderEPCSFactory(context).CreateObject(Guid.NewGuid());
                    enrolment.ProviderUid = epcs;
                    enrolment.Inactive = false;
                    Guid notEnrolled = AddProvider(context, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, null, true);
                    AddDirectoryEntry(context, notEnrolled, "New,ControlledSubstance");
                    context.SaveChanges();
                }
                LicenseVerification verification = root.GetInstance<LicenseVerification>();
                IDBContext db = root.DBContext;

                // The inactive user does not count, so mobile licences give 2, and 1 once the
                // first user is excluded.
                Assert.Equal(2, verification.DralanoMobileLicenseCounts(db, Guid.Empty));
                Assert.Equal(1, verification.DralanoMobileLicenseCounts(db, mobile));
                // Only the active user with signature licence 1 counts. Providers get users with
                // zero for both licences.
                Assert.Equal(1, verification.ICSSigLicenseCounts(db, Guid.Empty));
                // The count is 1, not 2, although the enrolled provider has two entries, so it
                // counts providers. The provider with no enrolment is not counted, and excluding
                // the enrolled one leaves 0.
                Assert.Equal(1, verification.EPCSLicenseCounts(db, Guid.Empty));
                Assert.Equal(0, verification.EPCSLicenseCounts(db, epcs));
            }
        }

        #endregion

        #region Concurrent licence seats

        [Fact]
        public void RegisteringASeatWithNoLicenceAnswersDoesNotHaveValidLicenseAndHoldsNoSeat()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // With no licence stored, registering a seat must be refused. The refusal carries
                // an empty licence uid and must leave no seat row behind.
                LicenseUseResponseObject response = root.GetInstance<ProductConcurrentLicenseUseService>()
                    .RegisterLicenseUse(root.DBContext, Guid.NewGuid(), "WORKSTATION1", ProductCode, Guid.NewGuid());

                Assert.Equal(ProductConcurrentLicenseUseService.LicenseStatus.DoesNotHaveValidLicense, response.LicenseStatus);
                Assert.Equal(Guid.Empty, response.LicenseUid);
                using (ObjectContext context = root.DBContext.GetObjectContext("seats", true))
                {
                    Assert.Empty(new ProductConcurrentLicenseUseFactory(context).FindAllObjects());
                }
            }
        }

        [Fact]
        public void AHeldSeatIsRefreshedAndReleasedOnce()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // A seat is seeded directly for a separate application instance, skipping
                // RegisterLicenseUse and its licence check.
                Guid seat = AddSeat(root.DBContext, Guid.NewGuid());
                ProductConcurrentLicenseUseService service = root.GetInstance<ProductConcurrentLicenseUseService>();

                // Refreshing an existing seat returns true and sets its LastUsedDate, which the
                // next block reads back.
                Assert.True(service.UpdateLicenseUse(root.DBContext, seat));
                using (ObjectContext context = root.DBContext.GetObjectContext("seats", true))
                {
                    Assert.NotNull(new ProductConcurrentLicenseUseFactory(context).FindObject(seat).LastUsedDate);
                }
                Assert.True(service.DisposeLicenseUse(root.DBContext, seat));

                // Once the seat is released, both calls return false, so releasing twice does not
                // succeed twice.
                Assert.False(service.UpdateLicenseUse(root.DBContext, seat));
                Assert.False(service.DisposeLicenseUse(root.DBContext, seat));
            }
        }

        #endregion

        #region Registration

        [Fact]
        public void RegisteringAndRelicensingTheDatabaseAreRefusedByTheRegistrationServerAndStoreNothing()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (RegistrationServer server = RegistrationServer.Start())
            {
                // Points the registration service parameter at the stub, so both calls below reach
                // it.
                SetParameter(root.DBContext, "RegistrationServiceUrl", server.Url);
                LicenseVerification verification = root.GetInstance<LicenseVerification>();

                Assert.False(verification.RegisterDatabase(root.DBContext));
                Assert.False(verification.Relicense(root.DBContext));

                // Each of the two calls was refused once by the stub, and no registration info was
                // stored.
                Assert.Equal(2, server.Refused);
                using (ObjectContext context = root.DBContext.GetObjectContext("registration", true))
                {
                    Assert.Null(root.GetInstance<IRegistrationSvc>().GetRegistrationInfo(context));
                }
            }
        }

        #endregion

        #region Recurring scheduled card payments

        [Fact]
        public void RecurringScheduledPaymentsJobPostsTheDuePaymentIntoTheMonthsScheduledPaymentsBatch()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                // The card settings point at the stub, and the responsible party is saved first,
                // so the due payment can name an existing party by its uid string.
                EnableCardProcessing(root.DBContext, gateway.Url);
                Guid party = AddResponsibleParty(root.DBContext);
                // Queues one payment for this merchant and today's date, with transaction id 5001
                // and amount 125.50.
                gateway.SetDuePayment(MerchantId, DateTime.Today, 5001, party.ToString(), 125.50m);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                Assert.False(response.HasErrors);
                Assert.Equal(1, response.NumPayments);
                Assert.Equal(1, response.NumPaymentsAppliedToPrm);
                // The reply carries an audit workflow log uid as text, which must parse to a
                // non-empty Guid.
                Assert.NotEqual(Guid.Empty, new Guid(response.AuditWorkflowLogUid));
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    Payment payment = Assert.Single(new PaymentFactory(context).FindAllObjects());
                    Assert.Equal(party, payment.AccountResponsiblePartyUid);
                    Assert.Equal(125.50m, payment.Amount);
                    // The reference is the gateway transaction id written as text: 5001 becomes
                    // "5001".
                    Assert.Equal("5001", payment.Reference);
                    ARBatch batch = new ARBatchFactory(context).FindObject(payment.ARBatchUid);
                    // The batch is named from the first day of the current month, formatted
                    // yyyyMMdd, followed by " Scheduled Payments". Any run date within a month
                    // therefore gives the same name.
                    DateTime glDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    Assert.Equal(glDate.ToString("yyyyMMdd") + " Scheduled Payments", batch.Name);
                    CreditCardTransactionHistory history = Assert.Single(new CreditCardTransactionHistoryFactory(context).FindAllObjects());
                    Assert.Equal(payment.PaymentUid, history.PaymentUid);
                    // The transaction history links the posted payment to the gateway transaction
                    // id and marks it as a full payment.
                    Assert.Equal(5001, history.CreditCardTransactionId);
                    Assert.False(history.IsPartialPayment);
                }
            }
        }

        [Fact]
        public void RecurringScheduledPaymentsJobFindsNothingDueWhenTheGatewayHasNoPaymentForTheDate()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                EnableCardProcessing(root.DBContext, gateway.Url);
                // One payment is due tomorrow for the right merchant, and one is due today for
                // another merchant. Neither matches both the run date and the merchant, so nothing
                // is picked up.
                gateway.SetDuePayment(MerchantId, DateTime.Today.AddDays(1), 5002, AddResponsibleParty(root.DBContext).ToString(), 40m);
                gateway.SetDuePayment(MerchantId + 1, DateTime.Today, 5003, AddResponsibleParty(root.DBContext).ToString(), 40m);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                Assert.False(response.HasErrors);
                Assert.Equal(0, response.NumPayments);
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    Assert.Empty(new PaymentFactory(context).FindAllObjects());
                    // No payment means no scheduled-payments batch is created either. Batches with
                    // a null name are treated as empty text.
                    Assert.DoesNotContain(new ARBatchFactory(context).FindAllObjects(), batch => (batch.Name ?? string.Empty).EndsWith(" Scheduled Payments"));
                }
            }
        }

        [Fact]
        public void RecurringScheduledPaymentsJobCountsAPaymentPostedByAnEarlierRunAsAlreadyApplied()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                EnableCardProcessing(root.DBContext, gateway.Url);
                gateway.SetDuePayment(MerchantId, DateTime.Today, 5004, AddResponsibleParty(root.DBContext).ToString(), 80m);
                // The first run posts the payment. The stub still reports it as due when the job
                // runs again.
                RunJob(root, DateTime.Today);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                // The second run still sees the payment, counts it as already applied and posts no
                // second Payment row.
                Assert.Equal(1, response.NumPayments);
                Assert.Equal(0, response.NumPaymentsAppliedToPrm);
                Assert.Equal(1, response.NumPaymentsAlreadyAppliedToPrm);
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    Assert.Single(new PaymentFactory(context).FindAllObjects());
                }
            }
        }

        [Fact]
        public void RecurringScheduledPaymentsJobPostsTheApprovedPartOfAPartialApproval()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                EnableCardProcessing(root.DBContext, gateway.Url);
                // The extra argument is the approved amount: 100 was scheduled and 60 approved, so
                // only 60 is posted.
                gateway.SetDuePayment(MerchantId, DateTime.Today, 5005, AddResponsibleParty(root.DBContext).ToString(), 100m, 60m);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                Assert.Equal(1, response.NumPaymentsAppliedToPrm);
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    Assert.Equal(60m, Assert.Single(new PaymentFactory(context).FindAllObjects()).Amount);
                    CreditCardTransactionHistory history = Assert.Single(new CreditCardTransactionHistoryFactory(context).FindAllObjects());
                    Assert.True(history.IsPartialPayment);
                    // The history keeps both amounts, so the shortfall of 40 can be seen from this
                    // row.
                    Assert.Equal(60m, history.PartialPaymentAmount);
                    Assert.Equal(100m, history.ScheduledPaymentAmount);
                }
            }
        }

        [Fact]
        public void RecurringScheduledPaymentsJobPostsNothingForAnUnknownResponsibleParty()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                EnableCardProcessing(root.DBContext, gateway.Url);
                // The party uid is new and matches no saved responsible party.
                gateway.SetDuePayment(MerchantId, DateTime.Today, 5006, Guid.NewGuid().ToString(), 50m);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                // The payment is counted but not applied and not reported as an error, so an
                // unknown party is skipped without failing the run.
                Assert.Equal(1, response.NumPayments);
                Assert.Equal(0, response.NumPaymentsAppliedToPrm);
                Assert.False(response.HasErrors);
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    Assert.Empty(new PaymentFactory(context).FindAllObjects());
                }
            }
        }

        [Theory]
        [InlineData(false, "Credit card service is either disabled or an authentication error has occurred.")]
        [InlineData(true, "cardClient_ApplyRecurringSchedulePayments failed")]
        public void RecurringScheduledPaymentsJobReportsAnErrorWhenProcessingIsOffOrTheGatewayCannotBeReached(bool enabled, string expectedError)
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // When processing is off, no card settings are stored at all. When it is on, the
                // URL points at a port where nothing listens, so only the gateway call fails.
                if (enabled)
                {
                    EnableCardProcessing(root.DBContext, "http://127.0.0.1:" + ClosedPort() + "/CardProc/Service1.svc");
                }

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                Assert.True(response.HasErrors);
                Assert.Equal(0, response.NumPayments);
                using (ObjectContext context = root.DBContext.GetObjectContext("check", true))
                {
                    // Both failures leave exactly one service-call history row, named after the
                    // job method and holding the expected message.
                    CreditCardServiceCallHistory error = Assert.Single(new CreditCardServiceCallHistoryFactory(context).FindAllObjects());
                    Assert.Equal(nameof(RecurringScheduledPayments.RecurringScheduledPaymentsJob), error.MethodName);
                    Assert.Contains(expectedError, error.ErrorMessage);
                }
            }
        }

        [Fact]
        public void RecurringScheduledPaymentsJobDoesNotCallTheGatewayWithoutItsSignIn()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (CardGateway gateway = CardGateway.Start())
            {
                EnableCardProcessing(root.DBContext, gateway.Url);
                // Blanking the password after the settings are saved leaves processing enabled but
                // without the sign-in.
                SetParameter(root.DBContext, "CreditCardServicePassword", string.Empty);
                gateway.SetDuePayment(MerchantId, DateTime.Today, 5007, AddResponsibleParty(root.DBContext).ToString(), 50m);

                RecurringScheduledPaymentsJobResponseType response = RunJob(root, DateTime.Today);

                Assert.True(response.HasErrors);
                // A payment is due, yet none is counted, and the run reports an error.
                Assert.Equal(0, response.NumPayments);
            }
        }

        #endregion

        #region Helpers

        private static RecurringScheduledPaymentsJobResponseType RunJob(CompositionRoot root, DateTime date)
        {
            // The date is written without a time-zone designation. Each run gets a fresh
            // DefaultBatchUserUid.
            string request = "<RecurringScheduledPaymentsJobRequestType><Date>" + XmlConvert.ToString(date, XmlDateTimeSerializationMode.Unspecified)
                + "</Date><DefaultBatchUserUid>" + Guid.NewGuid() + "</DefaultBatchUserUid></RecurringScheduledPaymentsJobRequestType>";
            // The job takes its class and method names, the request XML and the root's IDBContext.
            var job = new RecurringScheduledPayments(nameof(RecurringScheduledPayments), nameof(RecurringScheduledPayments.RecurringScheduledPaymentsJob), request, root.GetInstance<IDBContext>());

            string responseMessage = job.RecurringScheduledPaymentsJob();

            using (var reader = new StringReader(responseMessage))
            {
                // The reply is XML text, deserialized into the response type so the tests can read
                // its counts and flags.
                return (RecurringScheduledPaymentsJobResponseType)new XmlSerializer(typeof(RecurringScheduledPaymentsJobResponseType)).Deserialize(reader);
            }
        }

        private static void EnableCardProcessing(IDBContext db, string gatewayUrl)
        {
            using (ObjectContext context = db.GetObjectContext("card settings", true))
            {
                // These calls pass false, and the changes are saved once by the SaveChanges call
                // at the end of this method.
                ListProductParameter.SetParameterValue(context, "CreditCardProcessingEnabled", true, false);
                ListProductParameter.SetParameterValue(context, "CreditCardServiceUrl", gatewayUrl, false);
                ListProductParameter.SetParameterValue(context, "CreditCardServiceUserName", "practice", false);
                ListProductParameter.SetParameterValue(context, "CreditCardServicePassword", "secret", false);
                // The merchant id is stored as an integer parameter row that is created directly.
                ListProductParameter merchant = new ListProductParameterFactory(context).CreateObject(Guid.NewGuid());
                merchant.ParameterName = "CreditCardMerchantId";
                merchant.IntegerValue = MerchantId;
                merchant.Inactive = false;
                context.SaveChanges();
            }
        }

        private static void SetParameter(IDBContext db, string name, string value)
        {
            using (ObjectContext context = db.GetObjectContext("settings", true))
            {
                // This call passes true, and this method calls no SaveChanges of its own. The
                // tests that follow rely on the value being stored.
                ListProductParameter.SetParameterValue(context, name, value, true);
            }
        }

        /// <summary>A licence text that grants nothing (blank or not XML).</summary>
        private static void StoreLicence(IDBContext db, string licence)
        {
            using (ObjectContext context = db.GetObjectContext("licence", true))
            {
                // The licence text goes into the XMLValue of an active RegistrationCustomerLicense
                // row, where ValidateDatabase finds it.
                ListProductParameter parameter = new ListProductParameterFactory(context).CreateObject(Guid.NewGuid());
                parameter.ParameterName = "RegistrationCustomerLicense";
                parameter.XMLValue = licence;
                parameter.Inactive = false;
                context.SaveChanges();
            }
        }

        private static Guid AddResponsibleParty(IDBContext db)
        {
            using (ObjectContext context = db.GetObjectContext("party", true))
            {
                AccountResponsibleParty party = new AccountResponsiblePartyFactory(context).CreateObject(Guid.NewGuid());
                party.Inactive = false;
                context.SaveChanges();
                // The returned uid is what the tests give the gateway stub as the party reference,
                // as a string.
                return party.AccountResponsiblePartyUid;
            }
        }

        /// <summary>The seat of another running application instance.</summary>
        private static Guid AddSeat(IDBContext db, Guid applicationInstance)
        {
            using (ObjectContext context = db.GetObjectContext("seat", true))
            {
                // No LastUsedDate is set here. The refresh test checks that value after
                // UpdateLicenseUse runs.
                ProductConcurrentLicenseUse seat = new ProductConcurrentLicenseUseFactory(context).CreateObject(Guid.NewGuid());
                seat.UserUid = Guid.NewGuid();
                seat.MachineName = "WORKSTATION2";
                seat.ProductCode = ProductCode;
                seat.ApplicationInstanceUid = applicationInstance;
                context.SaveChanges();
                return seat.ProductConcurrentLicenseUseUid;
            }
        }

        private static Guid AddProvider(ObjectContext context, ProviderBase.ProviderRoleIDs role, ProviderBase.ProviderLicenses licenses, decimal? fte, bool activeUser)
        {
            // The provider is created with the user's PersonUid, so the returned uid identifies
            // both. Nothing is saved here; the caller saves once after seeding.
            Guid personUid = AddUser(context, activeUser, 0, 0);
            Provider provider = new ProviderFactory(context).CreateObject(personUid);
            // The role and licence enums are stored as short. The licence flags are combined with
            // | before they are stored.
            provider.ProviderRoleID = (short)role;
            provider.ProviderLicense = (short)licenses;
            provider.FTE = fte;
            provider.Inactive = false;
            return personUid;
        }

        private static Guid AddUser(ObjectContext context, bool active, int dralanoMobile, int icsSig)
        {
            // A user holds a licence when its count is nonzero. The caller saves the user.
            UserPRM user = new UserPRMFactory(context).CreateObject(Guid.NewGuid());
            user.Inactive = !active;
            user.DralanoMobileLicense = dralanoMobile;
            user.ICSSigLicense = icsSig;
            return user.PersonUid;
        }

        private static void AddDirectoryEntry(ObjectContext context, Guid providerUid, string serviceLevels)
        {
            ProviderDirectory entry = new ProviderDirectoryFactory(context).CreateObject(Guid.NewGuid());
            entry.ProviderUid = providerUid;
            entry.ServiceSiteUid = Guid.NewGuid();
            // Service levels are one comma-separated string, and each entry gets its own new
            // service-site uid.
            entry.ServiceLevelList = serviceLevels;
            entry.Inactive = false;
        }

        /// <summary>A port of 127.0.0.1 on which nothing listens.</summary>
        private static int ClosedPort()
        {
            // Binding port 0 lets the system choose a free port. The listener is read and then
            // stopped, so the port is left closed.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        #endregion
    }

    /// <summary>
    /// With DisableParallelization, tests in this collection do not run at the same time as other
    /// tests, so the process-wide context change stays isolated.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class LicenceSwitchCollection
    {
        public const string Name = "Licence switch";
    }

    /// <summary>
    /// The licence check switched off by the server runtime context, which is process-wide: these
    /// tests run alone.
    /// </summary>
    [Collection(LicenceSwitchCollection.Name)]
    public class LicenceSwitchTests
    {
        [Fact]
        public void ValidateDatabaseSwitchedOffByTheRuntimeContextAnswersNothing()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                try
                {
                    // A runtime context whose last argument is false switches the licence check
                    // off. With the check off, ValidateDatabase is expected to return null.
                    ServerRuntimeContext.CurrentRuntimeContext = new ServerRuntimeContext(TestRoot.Server, 8731, "ApplicationServer", false);

                    Assert.Null(root.GetInstance<LicenseVerification>().ValidateDatabase(root.DBContext, true));
                }
                finally
                {
                    // Runs in finally so the normal runtime context is restored even when the
                    // assert fails. Otherwise later tests would run with the licence check still
                    // off.
                    Startup.SetRuntimeContext(TestRoot.Server, 8731, "ApplicationServer");
                }
            }
        }
    }
}
