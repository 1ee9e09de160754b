using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ApplicationServer;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Service;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Services.Email;
using cyviRix.FrameworkBO.Services.Notifications.Models;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.IMODiagnosisSearch;
using cyviRix.FrameworkBO.Util.MobileUtils;
using cyviRix.FrameworkBO.Util.Surescripts;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Stubs.EmailProvider;
using Stubs.Http;
using Stubs.MobileGateway;
using Stubs.Surescripts;
using Stubs.Telehealth;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so the root field gives every test
    /// its own fresh database.
    /// </summary>
    public class TelehealthClientTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        /// <summary>
        /// Resolved anew at each use, but always from the same root, so every call in a test shares
        /// one database.
        /// </summary>
        private IDralerexTelehealthClientService Service => root.GetInstance<IDralerexTelehealthClientService>();

        [Fact]
        public void SendsTheInitialEmailAndTextOfAVideoVisit()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                string clientId = UtilTestData.Register(oc, false);
                UtilTestData.Practice(oc);
                Patient patient = UtilTestData.NewPatient(oc, "pat.doe@mail.example", UtilTestData.NewPhone(oc, "(555) 234-5678", SystemGuid.PhoneType_TextCell));
                Appointment appt = UtilTestData.NewVideoAppointment(oc, patient, UtilTestData.NewProvider(oc));
                TelehealthServerStandIn server = TelehealthServerStandIn.At(Service.GetTelehealthServerUrl(oc));
                SendGridStandIn email = UtilTestData.EmailProvider(oc);

                // Registration must be refreshed before sending; without it the send and sync
                // calls fail with a missing ApiKey error, as the unregistered test below shows.
                Assert.True(Service.RefreshClientRegistration(oc));
                CommandResult<NotificationStatus> sent = Service.SendInitialEmail(oc, appt.AppointmentUid);
                CommandResult texted = Service.SendInitialSMS(oc, appt.AppointmentUid);

                Assert.True(sent.IsSuccess, sent.GetFirstError());
                Assert.Equal("pat.doe@mail.example", sent.Value.EmailAddress);
                // Exactly one mail to the patient is expected; Single fails on none or on a
                // duplicate.
                SendGridStandIn.Mail mail = email.MailsTo("pat.doe@mail.example").Single();
                Assert.Equal("office@practice.example", mail.From);
                Assert.Equal("Your appointment with Dr. Ann Lee", mail.Subject);
                // The time comes from UtilTestData.VisitStart (2030-07-04 15:05), shown as
                // 7/4/2030 at 3:05; only the opening is compared, so the rest of the time text is
                // left open.
                Assert.StartsWith("<p>Dear Pat,</p><p>Your video visit with Dr. Ann Lee at Elm Street Clinic is on 7/4/2030 at 3:05", mail.Html);
                Assert.Contains("Elm Street Clinic<br/>4 Main St<br/>Springfield, IL 62701<br/>(555) 100-2000", mail.Html);
                Assert.True(texted.IsSuccess, texted.GetFirstError());
                KeyValuePair<string, string> text = server.SentTexts(clientId).Single();
                // The stored number (555) 234-5678 is expected in E.164 form: digits only behind
                // +1, giving +15552345678.
                Assert.Equal("+15552345678", text.Key);
                Assert.StartsWith("Elm Street Clinic: your video visit with Dr. Ann Lee is on 7/4/2030 at 3:05", text.Value);
            }
        }

        [Fact]
        public void SyncsTheAppointmentAndPollsItsActivity()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                string clientId = UtilTestData.Register(oc, false);
                UtilTestData.Practice(oc);
                Appointment appt = UtilTestData.NewVideoAppointment(oc, UtilTestData.NewPatient(oc, "pat.doe@mail.example"), UtilTestData.NewProvider(oc));
                string serverUrl = Service.GetTelehealthServerUrl(oc);
                TelehealthServerStandIn server = TelehealthServerStandIn.At(serverUrl);
                Assert.True(Service.RefreshClientRegistration(oc));

                // Polling from anchor 0 returns all activity so far; the anchor it returns is used
                // below to check that a second poll finds nothing new.
                CommandResult<string> synced = Service.SendTelehealthAppointment(oc, appt.AppointmentUid);
                CommandResult<ActivityDto> polled = Service.PollForActivityUpdates(oc, 0);

                Assert.True(synced.IsSuccess, synced.GetFirstError());
                // The sync result is a room path, /room/ plus the appointment uid, not a full url;
                // the join email later puts the server url in front of it.
                Assert.Equal("/room/" + appt.AppointmentUid, synced.Value);
                XElement participant = server.Encounters(clientId)[appt.AppointmentUid.ToString()].Element("Participant");
                Assert.Equal("Doe", (string)participant.Element("LastName"));
                Assert.Equal("62704", (string)participant.Element("ZipCode"));
                Assert.True(polled.IsSuccess, polled.GetFirstError());
                ActivityDto.Activity activity = Assert.Single(polled.Value.Activities);
                Assert.Equal("EncounterAdded", activity.ActivityType);
                Assert.Equal(appt.AppointmentUid.ToString(), activity.EncounterReferenceId);
                Assert.Empty(Service.PollForActivityUpdates(oc, polled.Value.Anchor).Value.Activities);

                // The room path is stored on the appointment and saved before the join email is
                // built, because the link in that email is the server url followed by this stored
                // path.
                appt.TelehealthExternalUrl = synced.Value;
                oc.SaveChanges();
                Assert.Contains("Join now at " + serverUrl + "/room/" + appt.AppointmentUid, Service.GenerateJoinRoomEmailContent(oc, appt));
                Assert.Equal("Join your video appointment with Dr. Ann Lee", Service.GenerateJoinRoomEmailSubject(oc, appt));
            }
        }

        [Fact]
        public void TextsTheFirstCompleteTextCellNumberWithOrWithoutItsCountryCode()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                string clientId = UtilTestData.Register(oc, false);
                UtilTestData.Practice(oc);
                // The phones fill Phone1 to Phone3 in order: an office number, a truncated
                // text-cell number and a complete text-cell number with a leading 1. The expected
                // target is the third, so the office type and the incomplete number are passed
                // over and the leading 1 is not doubled: +15552345678.
                Patient patient = UtilTestData.NewPatient(oc, "pat.doe@mail.example",
                    UtilTestData.NewPhone(oc, "(555) 111-2222", SystemGuid.PhoneType_Office),
                    UtilTestData.NewPhone(oc, "555-12", SystemGuid.PhoneType_TextCell),
                    UtilTestData.NewPhone(oc, "1 (555) 234-5678", SystemGuid.PhoneType_TextCell));
                Appointment appt = UtilTestData.NewVideoAppointment(oc, patient, UtilTestData.NewProvider(oc));
                TelehealthServerStandIn server = TelehealthServerStandIn.At(Service.GetTelehealthServerUrl(oc));
                Assert.True(Service.RefreshClientRegistration(oc));

                CommandResult texted = Service.SendJoinRoomSMS(oc, appt.AppointmentUid);

                Assert.True(texted.IsSuccess, texted.GetFirstError());
                Assert.Equal("+15552345678", server.SentTexts(clientId).Single().Key);
                // Seven digits have no area code, and the formatter is expected to give null for
                // them.
                Assert.Null(Service.FormatTwilioPhoneNumber("555-2345"));
            }
        }

        [Fact]
        public void LeavesTheProviderOutWhenTheAppointmentHasNone()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                UtilTestData.Practice(oc);
                // A null provider leaves ProviderUid as Guid.Empty; subject and text then name the
                // practice in place of the doctor.
                Appointment appt = UtilTestData.NewVideoAppointment(oc, UtilTestData.NewPatient(oc, "pat.doe@mail.example"), null);

                Assert.Equal("Your appointment with Elm Street Clinic", Service.GenerateInitialEmailSubject(oc, appt));
                Assert.StartsWith("Elm Street Clinic: your video visit is on 7/4/2030 at 3:05", Service.GenerateInitialSMSContent(oc, appt));
            }
        }

        [Fact]
        public void SendsAndPollsNothingBeforeThePracticeIsRegisteredWithTheServer()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                // RefreshClientRegistration is never called here, so no telehealth API key is
                // stored.
                string clientId = UtilTestData.Register(oc, false);
                UtilTestData.Practice(oc);
                Patient patient = UtilTestData.NewPatient(oc, "pat.doe@mail.example", UtilTestData.NewPhone(oc, "(555) 234-5678", SystemGuid.PhoneType_TextCell));
                Appointment appt = UtilTestData.NewVideoAppointment(oc, patient, UtilTestData.NewProvider(oc));
                TelehealthServerStandIn server = TelehealthServerStandIn.At(Service.GetTelehealthServerUrl(oc));

                CommandResult texted = Service.SendInitialSMS(oc, appt.AppointmentUid);
                CommandResult<string> synced = Service.SendTelehealthAppointment(oc, appt.AppointmentUid);
                CommandResult<ActivityDto> polled = Service.PollForActivityUpdates(oc, 0);

                Assert.Contains("Missing Telehealth ApiKey", texted.GetFirstError());
                Assert.Contains("Missing Telehealth ApiKey", synced.GetFirstError());
                // Polling reports its own wording, not the "Missing Telehealth ApiKey" text that
                // the send and sync calls carry.
                Assert.Equal("Telehealth ApiKey not found. Client may not be registered with Telehealth Server", polled.GetFirstError());
                Assert.Empty(server.SentTexts(clientId));
            }
        }

        [Fact]
        public void ReportsAKeyTheServerRejectsAsUnauthorized()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                UtilTestData.Register(oc, false);
                UtilTestData.Practice(oc);
                TelehealthServerStandIn.At(Service.GetTelehealthServerUrl(oc));
                Assert.True(Service.RefreshClientRegistration(oc));
                Service.SaveTelehealthApiKey(oc, "revoked");

                CommandResult<ActivityDto> polled = Service.PollForActivityUpdates(oc, 0);

                Assert.False(polled.IsSuccess);
                Assert.Equal("Unauthorized", polled.GetFirstError());
            }
        }

        [Fact]
        public void FailsTheEmailOfAPatientWithoutAValidAddress()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                UtilTestData.Practice(oc);
                Appointment appt = UtilTestData.NewVideoAppointment(oc, UtilTestData.NewPatient(oc, "pat.doe at mail"), UtilTestData.NewProvider(oc));
                SendGridStandIn email = UtilTestData.EmailProvider(oc);

                CommandResult<NotificationStatus> sent = Service.SendInitialEmail(oc, appt.AppointmentUid);

                Assert.False(sent.IsSuccess);
                Assert.Equal("The patient has no valid email address.", sent.GetFirstError());
                Assert.Empty(email.MailsTo("pat.doe at mail"));
            }
        }

        [Fact]
        public void NeverReportsTelehealthLicensedWithoutALicence()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("telehealth", true))
            {
                // Only a registration is stored, and no licence.
                UtilTestData.Register(oc, false);

                // No licence is stored: reading the missing licence XML throws (as the code's comment says), so the
                // product is refused rather than reported licensed.
                Assert.ThrowsAny<Exception>(() => Service.IsTelehealthLicensed(oc));
            }
        }
    }

    public class MessageCenterTests
    {
        private readonly CompositionRoot root = TestRoot.Create();
        /// <summary>
        /// Random user uids: no user records are made, only permission, message and assignment rows
        /// that refer to them.
        /// </summary>
        private readonly Guid me = Guid.NewGuid();
        private readonly Guid colleague = Guid.NewGuid();

        [Fact]
        public void CountsEachFiltersMessagesPerUrgencyAndLoadsAFiltersView()
        {
            // The uids are kept outside the setup context so the assertions can use them after
            // that context is disposed.
            Guid mine, assigned, createdOpen, openOfMine;
            using (ObjectContext oc = root.DBContext.GetObjectContext("messages", true))
            {
                // Mask 7 sets all three bits Permit describes, so every filter below is allowed
                // for me.
                UtilTestData.Permit(oc, me, 1 | 2 | 4);
                // Display orders -2 and -1 put Routine before Stat, the column order the counts
                // assertion expects.
                ListMessageUrgency routine = UtilTestData.Urgency(oc, "Routine", -2);
                ListMessageUrgency stat = UtilTestData.Urgency(oc, "Stat", -1);
                // "My messages" sets no controls; the other filters check the named radio buttons.
                mine = UtilTestData.Filter(oc, "My messages");
                assigned = UtilTestData.Filter(oc, "Assigned to me", "radioAssignedMe");
                createdOpen = UtilTestData.Filter(oc, "Created by me, open", "radioCreatedByMe", "_radioIncomplete");
                // Six messages: Routine open and Stat completed to me from the colleague, Stat
                // open and Routine completed from me to the colleague, a Stat one between
                // colleagues only, and a Routine one reaching me only through a group. The
                // expected counts follow from these, e.g. "Created by me, open" gives Routine 0
                // (my Routine one is completed) and Stat 1; "My messages" gives 3 and 2,
                // everything except the colleague-only message.
                UtilTestData.Message(oc, routine, colleague, false, new[] { me });
                UtilTestData.Message(oc, stat, colleague, true, new[] { me });
                openOfMine = UtilTestData.Message(oc, stat, me, false, new[] { colleague });
                UtilTestData.Message(oc, routine, me, true, new[] { colleague });
                UtilTestData.Message(oc, stat, colleague, false, new[] { colleague });
                UtilTestData.AssignToGroupOf(oc, UtilTestData.Message(oc, routine, colleague, false, new Guid[0]), me);
                // Permit, Urgency, Filter and Message rows are not saved by the helpers; this
                // SaveChanges stores them all.
                oc.SaveChanges();
            }

            // The result is XML with a columns list of urgency names and one filter element per
            // requested uid, whose Table element carries a count attribute per urgency name, read
            // through UtilTestData.Counts.
            XElement counts = XElement.Parse(root.GetInstance<MessageFilter>().GetMessageViewCounts(root.DBContext, new[] { mine, assigned, createdOpen }, me, 2));

            Assert.Equal(new[] { "Routine", "Stat" }, counts.Element("columns").Elements("column").Select(c => (string)c.Attribute("name")));
            Assert.Equal(new[] { 3, 2 }, UtilTestData.Counts(counts, mine, "Routine", "Stat"));
            Assert.Equal(new[] { 1, 1 }, UtilTestData.Counts(counts, assigned, "Routine", "Stat"));
            Assert.Equal(new[] { 0, 1 }, UtilTestData.Counts(counts, createdOpen, "Routine", "Stat"));
            // GetMessageView returns a new ObjectContext holding the filter's messages, which the
            // caller disposes.
            using (ObjectContext view = root.GetInstance<MessageFilter>().GetMessageView(root.DBContext, createdOpen, me))
            {
                Assert.Equal(new[] { openOfMine }, view.GetLocalObjects<ViewMessageFilter>(new FetchSpecification(typeof(ViewMessageFilter))).Select(m => m.MessageUid));
            }
            // The messages leave CreatedDate to the database, which gives it the time of the insert.
            string sentToday = UtilTestData.Criteria().Replace("</Filter>", "<Control Name=\"_timespanDate\" description=\"&lt;Timespan Unit=&quot;Day&quot; StartOffset=&quot;0&quot; /&gt;\" /></Filter>");
            // The same criteria with and without a day timespan of offset 0 must give the same
            // non-empty set; uids are sorted first so order doesn't matter.
            using (ObjectContext all = root.GetInstance<MessageFilter>().GetMessageViewWithCriteriaForMessageCenter(root.DBContext, UtilTestData.Criteria(), me))
            using (ObjectContext today = root.GetInstance<MessageFilter>().GetMessageViewWithCriteriaForMessageCenter(root.DBContext, sentToday, me))
            {
                var everything = new FetchSpecification(typeof(ViewMessageFilter));
                Assert.NotEmpty(today.GetLocalObjects<ViewMessageFilter>(everything));
                Assert.Equal(all.GetLocalObjects<ViewMessageFilter>(everything).Select(m => m.MessageUid).OrderBy(u => u), today.GetLocalObjects<ViewMessageFilter>(everything).Select(m => m.MessageUid).OrderBy(u => u));
            }
        }

        [Fact]
        public void ReportsAFilterTheUserMayNotUseInsteadOfCountingIt()
        {
            Guid createdOpen;
            // No Permit row is stored in this test, so me holds none of the message permissions.
            using (ObjectContext oc = root.DBContext.GetObjectContext("messages", true))
            {
                UtilTestData.Urgency(oc, "Routine", -2);
                createdOpen = UtilTestData.Filter(oc, "Created by me, open", "radioCreatedByMe", "_radioIncomplete");
                oc.SaveChanges();
            }

            // An unpermitted filter is reported in the counts XML as an Exception element with the
            // message and no Table, not thrown, while GetMessageView on the same filter throws
            // FilterSearchException.
            XElement filter = XElement.Parse(root.GetInstance<MessageFilter>().GetMessageViewCounts(root.DBContext, new[] { createdOpen }, me, 1)).Element("filter");

            Assert.Null(filter.Element("Table"));
            Assert.Equal("You do not have permission to see messages created by you.", (string)filter.Element("Exception").Attribute("exception"));
            Assert.Throws<FilterSearchException>(() => root.GetInstance<MessageFilter>().GetMessageView(root.DBContext, createdOpen, me));
        }

        [Fact]
        public void KeepsFacilityPortalMessagesFromUsersNotOnItsRoutingList()
        {
            Guid plain, typed;
            Guid clinical = Guid.NewGuid();
            using (ObjectContext oc = root.DBContext.GetObjectContext("messages", true))
            {
                UtilTestData.Permit(oc, me, 1 | 2 | 4);
                ListMessageUrgency routine = UtilTestData.Urgency(oc, "Routine", -2);
                // This message gets a sub type of the Facility Portal type; its uid isn't kept
                // because it is expected in no result.
                UtilTestData.Message(oc, routine, colleague, false, new[] { me }, SystemGuid.FacilityPortalMessageType);
                plain = UtilTestData.Message(oc, routine, colleague, false, new[] { me });
                typed = UtilTestData.Message(oc, routine, colleague, false, new[] { me }, clinical);
                oc.SaveChanges();
            }

            // With no message type chosen, the default criteria leave out the portal message and
            // keep the plain and the clinical ones.
            using (ObjectContext view = root.GetInstance<MessageFilter>().GetMessageViewWithCriteriaForMessageCenter(root.DBContext, UtilTestData.Criteria(), me))
            {
                Assert.Equal(new[] { plain, typed }.OrderBy(u => u), view.GetLocalObjects<ViewMessageFilter>(new FetchSpecification(typeof(ViewMessageFilter))).Select(m => m.MessageUid).OrderBy(u => u));
            }
            // The type control takes several type uids joined by ';'. The portal uid is written in
            // upper case, so its matching is expected not to depend on case. With both types asked
            // for, only the clinical message comes back and the portal one is still withheld.
            string bothTypes = UtilTestData.Criteria().Replace("</Filter>", "<Control Name=\"_findTextMessageType\" Guid=\"" + SystemGuid.FacilityPortalMessageType.ToString().ToUpper() + ";" + clinical + "\" /></Filter>");
            using (ObjectContext view = root.GetInstance<MessageFilter>().GetMessageViewWithCriteriaForMessageCenter(root.DBContext, bothTypes, me))
            {
                Assert.Equal(new[] { typed }, view.GetLocalObjects<ViewMessageFilter>(new FetchSpecification(typeof(ViewMessageFilter))).Select(m => m.MessageUid));
            }
            // Asking for the portal type alone is refused outright with FilterSearchException, not
            // answered with an empty view.
            string portalOnly = UtilTestData.Criteria().Replace("</Filter>", "<Control Name=\"_findTextMessageType\" Guid=\"" + SystemGuid.FacilityPortalMessageType + "\" /></Filter>");
            FilterSearchException refused = Assert.Throws<FilterSearchException>(
                () => root.GetInstance<MessageFilter>().GetMessageViewWithCriteriaForMessageCenter(root.DBContext, portalOnly, me));
            Assert.Equal("You do not have permission to see Facility Portal messages.", refused.Message);
        }
    }

    /// <summary>
    /// xUnit joins every class whose Collection attribute carries this Name into one collection,
    /// and DisableParallelization keeps that collection from running alongside the others.
    /// </summary>
    [CollectionDefinition(RuntimeContextCollection.Name, DisableParallelization = true)]
    public class RuntimeContextCollection
    {
        /// <summary>Tests that set the process's server or client runtime context run alone.</summary>
        public const string Name = "Runtime context";
    }

    [Collection(RuntimeContextCollection.Name)]
    public class MobileUtilTests
    {
        private readonly CompositionRoot root = TestRoot.Create();

        [Fact]
        public void BuildsTheGatewayAndPortalAddresses()
        {
            // Sets the process-wide server runtime context; the url helpers read it at each call,
            // as the reset further down shows.
            ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings = new MobileApiSettings { GatewayUrl = "http://127.0.0.1:8747/gateway" };
            IMobileUtil mobile = root.GetInstance<IMobileUtil>();

            // A trailing slash is added to the gateway url, and the portal addresses are built
            // beneath it from the given client id.
            Assert.Equal("http://127.0.0.1:8747/gateway/", mobile.GetGatewayUrl());
            Assert.Equal("http://127.0.0.1:8747/gateway/portal/v2/viewstatements/1234t", mobile.GetFriendlyStatementLoginUrl("1234t"));
            Assert.Equal("http://127.0.0.1:8747/gateway/portal/v2/optoutemail/1234t", mobile.GetFriendlyOptOutEmailUrl("1234t"));
            Assert.Equal("http://127.0.0.1:8747/gateway/portal/home/1234t", mobile.GetBasePatientPortalUrl("1234t"));
            // An empty client id gives an empty portal url, not the bare base.
            Assert.Equal(string.Empty, mobile.GetBasePatientPortalUrl(string.Empty));
            // With no gateway url configured, every built address comes back empty.
            ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings = new MobileApiSettings();
            Assert.Equal(string.Empty, mobile.GetGatewayUrl());
            Assert.Equal(string.Empty, mobile.GetFriendlyStatementLoginUrl("1234t"));
        }

        [Fact]
        public void FindsTheAppServerAndJobServerAddresses()
        {
            using (MobileGatewayStandIn gateway = MobileGatewayStandIn.Start("gateway-key"))
            using (ObjectContext oc = root.DBContext.GetObjectContext("mobile", true))
            {
                ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings = new MobileApiSettings { GatewayUrl = gateway.BaseUrl, ApiKey = "gateway-key", Ssl = true };
                // Only client 1234t is known to the gateway, so 9999t is expected to give an empty
                // base url.
                gateway.AddAppServer("1234t", "https://relay.example/1234t");
                // A JobEngine app server row on port 8000; the expected web API address uses https
                // and port 8002, not the stored port.
                ListAppServer jobEngine = new ListAppServerFactory(oc).CreateObject();
                jobEngine.Type = "JobEngine";
                jobEngine.AppServerName = "jobs.local";
                jobEngine.Port = 8000;
                oc.SaveChanges();
                MobileUtil mobile = root.GetInstance<MobileUtil>();

                Assert.Equal("https://relay.example/1234t", mobile.GetAppServerBaseUrl("1234t"));
                Assert.Equal(string.Empty, mobile.GetAppServerBaseUrl("9999t"));
                Assert.Equal("https://jobs.local:8002", mobile.GetJobServerWebApiBaseUrl(oc));
            }
        }

        [Fact]
        public void GivesThePracticeClientIdThroughTheSyncTaskRoute()
        {
            string customerNumber;
            using (ObjectContext oc = root.DBContext.GetObjectContext("mobile", true))
            {
                // A test licence, so the client id is expected to be the customer number with a
                // "t" suffix.
                customerNumber = UtilTestData.Register(oc, true);
            }
            // A free local port for the sync task server started below.
            int port = HttpStandIn.FreePort();

            using (var syncTasks = new SyncTaskManager(root.DBContext))
            {
                syncTasks.Start("127.0.0.1", port);
                // The call names the type and method as strings and runs GetClientIdFromPrm inside
                // the sync task server, which works on this root's database, then returns its
                // string result.
                string clientId = SyncTaskManagerClient.StartSyncTaskWithMethod<string>(
                    new PRMServerContext("127.0.0.1", port), typeof(MobileUtil).FullName, nameof(MobileUtil.GetClientIdFromPrm));

                Assert.Equal(customerNumber + "t", clientId);
            }
        }

        [Theory]
        [InlineData(true, null, "{0}t")]
        [InlineData(true, "GW77", "GW77")]
        [InlineData(false, "GW77", "{0}")]
        public void WorksOutThePracticeClientId(bool testLicense, string gatewayId, string expected)
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("mobile", true))
            {
                string customerNumber = UtilTestData.Register(oc, testLicense);
                ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings = new MobileApiSettings { GatewayId = gatewayId };

                Assert.Equal(string.Format(expected, customerNumber), root.GetInstance<MobileUtil>().GetClientId(oc));
            }
        }

        [Fact]
        public void ConfiguresTheMobileServiceForThePracticeUnderItsGatewayId()
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("mobile", true))
            {
                UtilTestData.Register(oc, true);
            }
            var settings = new MobileApiSettings { ApiKey = "api-key", GatewayApiKey = "gateway-key", GatewayId = "GW77", GatewayUrl = "http://127.0.0.1:8747", Port = 8733 };
            ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings = settings;
            MobileUtil mobile = root.GetInstance<MobileUtil>();
            IServerRuntimeContext runtime = root.GetInstance<IServerRuntimeContextRepository>().CurrentRuntimeContext;

            // Registration infos are read for this root's server and database; runtime is the
            // current server context holding the settings just set.
            List<RegistrationInfoDto> registrations = mobile.GetRegistrationInfos(null, runtime, new object[] { root.DBContext.Server, root.DBContext.Database });
            ServiceConfiguration configuration = mobile.CreateServiceConfiguration(settings, registrations);

            // The client id map is keyed by the lower-cased gateway id while the registered client
            // keeps GW77 as given; both API keys come back upper-cased, and the renewal interval
            // is 10 when the settings leave it unset.
            Assert.Equal("gw77", Assert.Single(configuration.ClientIds.Keys));
            ServiceConfiguration.RegisteredClientId client = configuration.SingleClientId;
            Assert.Equal("GW77", client.ClientId);
            Assert.Equal(root.DBContext.Database, client.DatabaseName);
            Assert.True(client.ShouldRegisterWithGateway);
            Assert.Equal("API-KEY", configuration.ApiKey);
            Assert.Equal("GATEWAY-KEY", configuration.GatewayApiKey);
            Assert.Equal(10, configuration.RenewalIntervalMinutes);
            Assert.Equal(Environment.MachineName, configuration.ServerHostName);
        }

        [Fact]
        public void GivesASinglePracticeWithoutAGatewayIdARandomTestClientId()
        {
            var settings = new MobileApiSettings { ApiKey = "api-key", GatewayApiKey = "gateway-key", RenewalIntervalMinutes = 5 };
            var registrations = new List<RegistrationInfoDto> { new RegistrationInfoDto { CustomerNumber = "test", IsTestLicense = true, DatabaseName = "PRM", ServerName = "127.0.0.1" } };

            ServiceConfiguration configuration = root.GetInstance<MobileUtil>().CreateServiceConfiguration(settings, registrations);

            // Without a gateway id, a single test-licence practice gets a generated id of 222,
            // three digits and "t", and that id is also its client id; the renewal interval of 5
            // set in the settings is kept.
            Assert.Matches("^222\\d{3}t$", configuration.GatewayId);
            Assert.Equal(configuration.GatewayId, Assert.Single(configuration.ClientIds.Values).ClientId);
            Assert.Equal(5, configuration.RenewalIntervalMinutes);
        }
    }

    [Collection(RuntimeContextCollection.Name)]
    public class ImoDiagnosisSearchTests
    {
        [Fact]
        public void FindsDiagnosesByTextAndByCode()
        {
            // The gateway holds lexical codes 1001 and 1002 (the two diabetes terms) and 1003
            // (hypertension, with no HCC values).
            using (MobileGatewayStandIn gateway = UtilTestData.ImoGateway())
            {
                // ImoSearch sets the process-wide client runtime context to this gateway and key,
                // which is why the class is in the runtime-context collection.
                IMODiagnosisSearchUtility search = UtilTestData.ImoSearch(gateway, gateway.ApiKey);

                List<DxDto> byText = search.FindDiagnosisByCodeDescription("type 2 diabetes");

                // A text search is expected to return both diabetes terms, E11.9 first and E11.65
                // second.
                Assert.Equal(new[] { "E11.9", "E11.65" }, byText.Select(d => d.Code10));
                Assert.Equal("250.00", byText[0].Code9);
                Assert.Equal("Type 2 diabetes mellitus without complications", byText[0].CodeDescription);
                // The HCC values land in nullable fields, and the model category given as the
                // string "19" comes back as the integer 19.
                Assert.Equal(0.105m, byText[0].HccCommunityFactorsNull);
                Assert.Equal(19, byText[0].HccModelCatNull);
                Assert.Equal(1001L, byText[0].LexicalCodeNull);
                // A null ICD-9 code matches on ICD-10 alone; the ICD-10 match ignores case
                // (e11.9); and an ICD-9 that belongs to another term (401.9 with E11.9) gives
                // nothing.
                Assert.Equal(new[] { "E11.9" }, search.FindDiagnosisByCode(null, "E11.9").Select(d => d.Code10));
                Assert.Equal(new[] { "E11.9" }, search.FindDiagnosisByCode("250.00", "e11.9").Select(d => d.Code10));
                Assert.Empty(search.FindDiagnosisByCode("401.9", "E11.9"));
            }
        }

        [Fact]
        public void FindsADiagnosisByItsLexicalCode()
        {
            using (MobileGatewayStandIn gateway = UtilTestData.ImoGateway())
            {
                IMODiagnosisSearchUtility search = UtilTestData.ImoSearch(gateway, gateway.ApiKey);

                DxDto hypertension = search.FindDiagnosisByLexicalCode("1003");

                Assert.Equal("I10", hypertension.Code10);
                // Hypertension was added with null HCC values, and they stay null.
                Assert.Null(hypertension.HccCommunityFactorsNull);
                Assert.Null(hypertension.HccModelCatNull);
                // An unknown lexical code gives null, not an exception.
                Assert.Null(search.FindDiagnosisByLexicalCode("9999"));
            }
        }

        [Fact]
        public void FindsNothingWhenTheGatewayRefusesTheKey()
        {
            using (MobileGatewayStandIn gateway = UtilTestData.ImoGateway())
            {
                // The gateway was started with imo-key, so "revoked" is refused; the searches then
                // give empty and null instead of throwing.
                IMODiagnosisSearchUtility search = UtilTestData.ImoSearch(gateway, "revoked");

                Assert.Empty(search.FindDiagnosisByCodeDescription("type 2 diabetes"));
                Assert.Null(search.FindDiagnosisByLexicalCode("1003"));
            }
        }
    }

    public class SpecialtyOnboardingTests
    {
        private static readonly XNamespace Spo = "http://www.surescripts.com/messaging";
        private static readonly XNamespace Datatypes = "http://www.ncpdp.org/schema/datatypes";
        private static readonly XNamespace Transport = "http://www.ncpdp.org/schema/transport";
        private static readonly XNamespace Structures = "http://www.ncpdp.org/schema/structures";

        [Fact]
        public void PostsTheInitiationRequestAndRecordsTheAcknowledgement()
        {
            // Each test here builds its own root, so there is no root field.
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("spo", true))
            {
                string customerNumber = UtilTestData.Register(oc, true);
                RelVisitMedication prescription = UtilTestData.NewSpecialtyPrescription(oc, "4412345");
                Guid outbound = Guid.NewGuid();
                SurescriptsSpoStandIn surescripts = UtilTestData.Surescripts(oc);

                // PostSpoRequest builds the SPO initiation XML, posts it to the configured
                // Surescripts url, and records the outcome on the prescription: SPO status,
                // status, status message and the request text.
                SpoInitiation.PostSpoRequest(oc, prescription, outbound);

                Assert.Equal(RelVisitMedication.SpoStatuss.Accepted, prescription.SpoStatus);
                Assert.Equal(RelVisitMedication.Statuss.Sent, prescription.Status);
                Assert.Equal("SPE Request Acknowledged", prescription.StatusMessage);
                // Among all received requests, picks the one whose PrescriberOrderNumber is the
                // outbound guid in its 32-digit "N" form.
                XElement request = surescripts.Requests.Select(r => r.Root).Single(r => PrescriberOrderNumber(r) == outbound.ToString("N"));
                Assert.Equal("SPOINI", (string)request.Element(Spo + "Header").Element(Transport + "To"));
                XElement initiation = request.Element(Spo + "Body").Element(Spo + "SPOInitiationRequest");
                Assert.Equal("4412345", (string)initiation.Element(Spo + "Pharmacy").Element(Structures + "Identification").Element(Datatypes + "NCPDPID"));
                XElement patient = initiation.Element(Spo + "Patient");
                // The patient id is the practice client id, the customer number plus "t" for this
                // test licence.
                Assert.Equal(customerNumber + "t", (string)patient.Element(Structures + "Identification").Element(Datatypes + "MutuallyDefined"));
                Assert.Equal("1980-03-07", (string)patient.Element(Structures + "DateOfBirth").Element(Datatypes + "Date"));
                Assert.Equal("F", (string)patient.Element(Structures + "Gender"));
                XElement prescriber = initiation.Element(Spo + "Prescriber");
                Assert.Equal("1234567893", (string)prescriber.Element(Structures + "Identification").Element(Datatypes + "NPI"));
                // The site's office phone 555-200-1000 is expected as ten digits with no
                // separators.
                Assert.Equal("5552001000", (string)prescriber.Element(Structures + "CommunicationNumbers").Element(Datatypes + "PrimaryTelephone").Element(Datatypes + "Number"));
                Assert.Equal("00074055402", (string)initiation.Element(Spo + "MedicationPrescribed").Element(Structures + "DrugCoded").Element(Datatypes + "ProductCode").Element(Datatypes + "Code"));
                // The stored SpoRequest must match the posted XML exactly once formatting
                // whitespace is dropped.
                Assert.Equal(request.ToString(SaveOptions.DisableFormatting), XDocument.Parse(prescription.SpoRequest).Root.ToString(SaveOptions.DisableFormatting));
            }
        }

        [Fact]
        public void PostsEachPracticesOwnClientIdFetchedFromItsServer()
        {
            // Two roots, each over its own database and with its own sync task server on its own
            // port; each post fetches the client id through its own server, so the ids differ and
            // the second one matches the second database's customer number.
            CompositionRoot first = TestRoot.Create();
            CompositionRoot second = TestRoot.Create();
            int firstPort = HttpStandIn.FreePort();
            int secondPort = HttpStandIn.FreePort();
            using (var firstServer = new SyncTaskManager(first.DBContext))
            using (var secondServer = new SyncTaskManager(second.DBContext))
            {
                firstServer.Start("127.0.0.1", firstPort);
                secondServer.Start("127.0.0.1", secondPort);

                string firstId = PostThroughServer(first, new PRMServerContext("127.0.0.1", firstPort));
                string secondId = PostThroughServer(second, new PRMServerContext("127.0.0.1", secondPort));

                Assert.NotEqual(firstId, secondId);
                using (ObjectContext oc = second.DBContext.GetObjectContext("spo", true))
                {
                    Assert.Equal(ListProductParameter.GetParameterValue<string>(oc, "RegistrationCustomerNumber") + "t", secondId);
                }
            }
        }

        [Fact]
        public void PostsNothingForAnOrdinaryDrugOrWithoutAPharmacy()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("spo", true))
            {
                UtilTestData.Register(oc, true);
                RelVisitMedication ordinary = UtilTestData.NewSpecialtyPrescription(oc, "4412345");
                // Clearing the specialty flag makes PostSpoRequest do nothing: no request is
                // stored and the SPO status stays 0.
                ordinary.FormularyXML.IsSpecialtySureScripts = false;
                RelVisitMedication noPharmacy = UtilTestData.NewSpecialtyPrescription(oc, "4412345");
                // Clearing the SIG's pharmacy, while the prescription keeps its own, gives a
                // failure before anything is posted, with the "Pharmacy Not Set" message.
                noPharmacy.MedicationSIG.PharmacyUid = Guid.Empty;

                SpoInitiation.PostSpoRequest(oc, ordinary, Guid.NewGuid());
                SpoInitiation.PostSpoRequest(oc, noPharmacy, Guid.NewGuid());

                Assert.Null(ordinary.SpoRequest);
                Assert.Equal(0, (int)ordinary.SpoStatus);
                Assert.Null(noPharmacy.SpoRequest);
                Assert.Equal(RelVisitMedication.SpoStatuss.Failed, noPharmacy.SpoStatus);
                Assert.Equal("SPE Request Failed: Pharmacy Not Set", noPharmacy.StatusMessage);
            }
        }

        [Fact]
        public void MarksARequestSurescriptsRejectsAsFailed()
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("spo", true))
            {
                UtilTestData.Register(oc, true);
                RelVisitMedication prescription = UtilTestData.NewSpecialtyPrescription(oc, null);
                Guid outbound = Guid.NewGuid();
                SurescriptsSpoStandIn surescripts = UtilTestData.Surescripts(oc);

                SpoInitiation.PostSpoRequest(oc, prescription, outbound);

                Assert.Contains(surescripts.Requests, r => PrescriberOrderNumber(r.Root) == outbound.ToString("N"));
                Assert.Equal(RelVisitMedication.SpoStatuss.Failed, prescription.SpoStatus);
                Assert.Equal(RelVisitMedication.Statuss.Rejected, prescription.Status);
                Assert.Equal("SPE Request Failed", prescription.StatusMessage);
                Assert.Contains("Pharmacy NCPDPID", prescription.SpoResponse);
            }
        }

        /// <summary>
        /// Posts one specialty prescription with the given server context, so the client id is
        /// fetched through that sync task server, and returns the MutuallyDefined patient id from
        /// the stored request.
        /// </summary>
        private static string PostThroughServer(CompositionRoot root, PRMServerContext server)
        {
            using (ObjectContext oc = root.DBContext.GetObjectContext("spo", true))
            {
                UtilTestData.Register(oc, true);
                RelVisitMedication prescription = UtilTestData.NewSpecialtyPrescription(oc, "4412345");
                UtilTestData.Surescripts(oc);
                SpoInitiation.PostSpoRequest(oc, prescription, Guid.NewGuid(), server);
                Assert.Equal(RelVisitMedication.SpoStatuss.Accepted, prescription.SpoStatus);
                return (string)XDocument.Parse(prescription.SpoRequest).Root.Descendants(Datatypes + "MutuallyDefined").Single();
            }
        }

        /// <summary>
        /// Gives null when the request has no PrescriberOrderNumber; SingleOrDefault throws when it
        /// has more than one.
        /// </summary>
        private static string PrescriberOrderNumber(XElement request)
        {
            return (string)request.Descendants(Spo + "PrescriberOrderNumber").SingleOrDefault();
        }
    }

    /// <summary>The records the util tests make through the entity code, and the stand-ins at the addresses the data names.</summary>
    internal static class UtilTestData
    {
        /// <summary>
        /// Start of every video appointment; the expected texts show it as 7/4/2030 at 3:05.
        /// </summary>
        public static readonly DateTime VisitStart = new DateTime(2030, 7, 4, 15, 5, 0);

        /// <summary>Stores a registration (a new customer number, marked as a test one when asked); returns the number.</summary>
        public static string Register(ObjectContext oc, bool testLicense)
        {
            // "C" plus the first eight hex digits of a new guid, so each call stores a different
            // number.
            string customerNumber = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ListProductParameter.SetParameterValue(oc, "RegistrationCustomerNumber", customerNumber, false);
            ListProductParameter.SetParameterValue(oc, "RegistrationTestLicense", testLicense, true);
            return customerNumber;
        }

        /// <summary>Names the practice Elm Street Clinic, 4 Main St, Springfield, IL 62701, (555) 100-2000.</summary>
        public static void Practice(ObjectContext oc)
        {
            // Existing practice settings, address and phone are reused when present, so repeated
            // calls overwrite one set of records rather than adding more.
            PracticeSettings practice = PracticeSettings.GetPracticeSettings(oc, true) ?? new PracticeSettingsFactory(oc).CreateObject();
            practice.Name = "Elm Street Clinic";
            Address address = practice.MainAddress ?? new AddressFactory(oc).CreateObject();
            address.Address1 = "4 Main St";
            address.City = "Springfield";
            address.State = "IL";
            address.Zip = "62701";
            practice.MainAddressUid = address.AddressUid;
            Phone phone = practice.MainPhone ?? new PhoneFactory(oc).CreateObject();
            phone.PhoneNumber = "(555) 100-2000";
            practice.MainPhoneUid = phone.PhoneUid;
            oc.SaveChanges();
        }

        public static Phone NewPhone(ObjectContext oc, string number, Guid phoneType)
        {
            Phone phone = new PhoneFactory(oc).CreateObject();
            phone.PhoneNumber = number;
            phone.PhoneTypeUid = phoneType;
            return phone;
        }

        public static Person NewPerson(ObjectContext oc, string prefix, string firstName, string lastName, string email, params Phone[] phones)
        {
            Person person = new PersonFactory(oc).CreateObject();
            person.Prefix = prefix;
            person.FirstName = firstName;
            person.LastName = lastName;
            person.Email1 = email;
            person.Birthdate = (NeoDate)new DateTime(1980, 3, 7);
            Address address = new AddressFactory(oc).CreateObject();
            address.Address1 = "12 Elm St";
            address.City = "Springfield";
            address.State = "IL";
            address.Zip = "62704";
            person.Address1Uid = address.AddressUid;
            // Up to three phones fill Phone1 to Phone3 in order; missing slots get Guid.Empty, and
            // phones past the third are ignored.
            person.Phone1Uid = phones.Length > 0 ? phones[0].PhoneUid : Guid.Empty;
            person.Phone2Uid = phones.Length > 1 ? phones[1].PhoneUid : Guid.Empty;
            person.Phone3Uid = phones.Length > 2 ? phones[2].PhoneUid : Guid.Empty;
            return person;
        }

        /// <summary>Pat Doe, born 1980-03-07, female.</summary>
        public static Patient NewPatient(ObjectContext oc, string email, params Phone[] phones)
        {
            Person person = NewPerson(oc, null, "Pat", "Doe", email, phones);
            // A new gender row for each patient, with ANSI code "F" and Surescripts code "f".
            ListGender female = new ListGenderFactory(oc).CreateObject();
            female.ANSICode = "F";
            female.SurescriptsANSICode = "f";
            person.GenderUid = female.GenderUid;
            Patient patient = new PatientFactory(oc).CreateObject(person.PersonUid);
            // "MRN" plus six hex digits of a new guid, so each patient gets a different external
            // id.
            patient.ExternalID = "MRN" + Guid.NewGuid().ToString("N").Substring(0, 6);
            return patient;
        }

        /// <summary>Dr. Ann Lee, NPI 1234567893.</summary>
        public static Provider NewProvider(ObjectContext oc)
        {
            // No email and no phones, so every phone slot of the provider is Guid.Empty.
            Person person = NewPerson(oc, "Dr.", "Ann", "Lee", null);
            Provider provider = new ProviderFactory(oc).CreateObject(person.PersonUid);
            provider.NPI = "1234567893";
            provider.SPI = "6301875277001";
            return provider;
        }

        public static Appointment NewVideoAppointment(ObjectContext oc, Patient patient, Provider provider)
        {
            Appointment appt = new AppointmentFactory(oc).CreateObject();
            appt.PatientUid = patient.PersonUid;
            appt.ProviderUid = provider?.PersonUid ?? Guid.Empty;
            appt.StartDateTime = VisitStart;
            // Saved so the services, which take only the appointment uid, can load it.
            oc.SaveChanges();
            return appt;
        }

        /// <summary>The email provider at the address and with the key of the practice's settings.</summary>
        public static SendGridStandIn EmailProvider(ObjectContext oc)
        {
            return SendGridStandIn.At(
                ListProductParameter.GetParameterValue<string>(oc, EmailSvcFactory.ApiUrlParameterName),
                ListProductParameter.GetParameterValue<string>(oc, EmailSvcFactory.ApiKeyParameterName));
        }

        /// <summary>Surescripts at the address of the Specialty Patient Onboarding transmission configuration.</summary>
        public static SurescriptsSpoStandIn Surescripts(ObjectContext oc)
        {
            return SurescriptsSpoStandIn.At(new TransmissionConfigurationFactory(oc).FindObject(SystemGuid.TransmissionConfigurationSpecialtyPatientOnboard).Url);
        }

        /// <summary>
        /// A saved specialty prescription for Pat Doe by Dr. Ann Lee at the Main site (office phone 555-200-1000), to a
        /// pharmacy whose master record has the NCPDP id (none when null).
        /// </summary>
        public static RelVisitMedication NewSpecialtyPrescription(ObjectContext oc, string ncpdpId)
        {
            Patient patient = NewPatient(oc, "pat.doe@mail.example", NewPhone(oc, "(555) 234-5678", SystemGuid.PhoneType_TextCell));
            Provider provider = NewProvider(oc);
            ListServiceSite site = new ListServiceSiteFactory(oc).CreateObject();
            site.Name = "Main";
            site.Phone1Uid = NewPhone(oc, "555-200-1000", SystemGuid.PhoneType_Office).PhoneUid;
            Visit visit = new VisitFactory(oc).CreateObject();
            visit.PatientUid = patient.PersonUid;
            visit.ProviderUid = provider.PersonUid;
            visit.ServiceSiteUid = site.ServiceSiteUid;
            visit.VisitDate = (NeoDate)DateTime.Today;

            ListPharmacy pharmacy = new ListPharmacyFactory(oc).CreateObject();
            pharmacy.Name = "Specialty Rx";
            pharmacy.Phone1Uid = NewPhone(oc, "(555) 300-9000", SystemGuid.PhoneType_Work).PhoneUid;
            // Without an NCPDP id no master pharmacy is made and MasterPharmacyUid is not set
            // here.
            if (ncpdpId != null)
            {
                MasterPharmacy master = new MasterPharmacyFactory(oc).CreateObject();
                master.PharmacyID = ncpdpId;
                master.Name = "Specialty Rx";
                pharmacy.MasterPharmacyUid = master.MasterPharmacyUid;
            }

            MedicationSIG sig = new MedicationSIGFactory(oc).CreateObject();
            sig.Name = "Humira 40 mg/0.4 mL pen";
            sig.NDC = "00074055402";
            sig.Strength = "40";
            sig.PotencyUnitCode = "C28254";
            sig.FullTextSIG = "Inject 40 mg under the skin every 14 days";
            sig.FDB_MEDID = 591010;
            sig.DispenseAsWritten = true;
            sig.PharmacyUid = pharmacy.PharmacyUid;
            sig.ProviderUid = provider.PersonUid;
            SIGDetail detail = new SIGDetailFactory(oc).CreateObject();
            detail.MedicationSIGUid = sig.MedicationSIGUid;
            detail.Quantity = "2";
            detail.Duration = 28;

            RelVisitMedication prescription = new RelVisitMedicationFactory(oc).CreateObject();
            prescription.VisitUid = visit.VisitUid;
            prescription.MedicationSIGUid = sig.MedicationSIGUid;
            // Both the prescription and the SIG point at the same pharmacy; a test clears only the
            // SIG's one to reach the "Pharmacy Not Set" path.
            prescription.PharmacyUid = pharmacy.PharmacyUid;
            prescription.FormularyXML.IsSpecialtySureScripts = true;
            oc.SaveChanges();
            return prescription;
        }

        /// <summary>Gives the user the message permissions of mask (1 access, 2 own messages, 4 others' and assigned).</summary>
        public static void Permit(ObjectContext oc, Guid userUid, int mask)
        {
            // Not saved here; the caller's SaveChanges stores it with the rest.
            AccessControl permission = new AccessControlFactory(oc).CreateObject();
            permission.SecurityUid = SystemGuid.MessageSecurityUid;
            permission.ParentObjectUid = userUid;
            permission.Permission = mask;
        }

        public static ListMessageUrgency Urgency(ObjectContext oc, string name, int displayOrder)
        {
            ListMessageUrgency urgency = new ListMessageUrgencyFactory(oc).CreateObject();
            urgency.Name = name;
            // The external id is the upper-cased name, e.g. ROUTINE for Routine.
            urgency.ExternalID = name.ToUpperInvariant();
            urgency.HTMLColor = "#808080";
            urgency.Inactive = false;
            urgency.DisplayOrder = displayOrder;
            return urgency;
        }

        /// <summary>A saved message filter whose criteria sets the named check boxes and radio buttons.</summary>
        public static Guid Filter(ObjectContext oc, string name, params string[] checkedControls)
        {
            ListFilter filter = new ListFilterFactory(oc).CreateObject();
            filter.Name = name;
            filter.Criteria = Criteria(checkedControls);
            return filter.FilterUid;
        }

        /// <summary>The criteria of the message filter form: empty created-by and assigned-to finds, and the checked controls.</summary>
        public static string Criteria(params string[] checkedControls)
        {
            // Each checked control adds an element with Value="True", e.g.
            // Criteria("radioCreatedByMe") adds one before </Filter>; tests also splice extra
            // controls in by replacing that closing tag.
            return "<Filter><Control Name=\"_findTextCreatedBy\" Guid=\"\" /><Control Name=\"_findTextAssignedTo\" Guid=\"\" ForeignKeyIndex=\"\" />"
                + string.Concat(checkedControls.Select(c => "<Control Name=\"" + c + "\" Value=\"True\" />"))
                + "</Filter>";
        }

        /// <summary>
        /// A message of the message center: its urgency, creator, completion and assigned users; a
        /// message type gives it a sub type of that type.
        /// </summary>
        public static Guid Message(ObjectContext oc, ListMessageUrgency urgency, Guid createdBy, bool completed, Guid[] assignedTo, Guid? messageType = null)
        {
            Message message = new MessageFactory(oc).CreateObject();
            message.MessageUrgencyUid = urgency.MessageUrgencyUid;
            message.CreatedByUid = createdBy;
            // A completed message is completed by its own creator.
            if (completed)
            {
                message.Complete(createdBy);
            }
            if (messageType != null)
            {
                // A new sub type for each typed message; the message is tied to its type only
                // through this sub type.
                ListMessageSubType subType = new ListMessageSubTypeFactory(oc).CreateObject();
                subType.MessageTypeUid = messageType.Value;
                message.MessageSubTypeUid = subType.MessageSubTypeUid;
            }
            // An empty array leaves the message with no direct assignee.
            foreach (Guid userUid in assignedTo)
            {
                MessageUser assignee = new MessageUserFactory(oc).CreateObject();
                assignee.MessageUid = message.MessageUid;
                assignee.UserUid = userUid;
            }
            return message.MessageUid;
        }

        /// <summary>Assigns the message to a new user group whose one member is the user.</summary>
        public static void AssignToGroupOf(ObjectContext oc, Guid messageUid, Guid memberUid)
        {
            UserGroupMember member = new UserGroupMemberFactory(oc).CreateObject();
            // The group uid is a new guid with no group record; only the member row and the
            // assignment refer to it.
            member.UserGroupUid = Guid.NewGuid();
            member.MemberUserUid = memberUid;
            MessageUser assignee = new MessageUserFactory(oc).CreateObject();
            assignee.MessageUid = messageUid;
            assignee.UserGroupUid = member.UserGroupUid;
        }

        /// <summary>The counts a filter of GetMessageViewCounts gives for the urgencies.</summary>
        public static int[] Counts(XElement counts, Guid filterUid, params string[] urgencies)
        {
            // Single throws unless exactly one filter has the uid, and a filter without a Table
            // makes the attribute read fail; each urgency count is read as an integer attribute of
            // the Table.
            XElement table = counts.Elements("filter").Single(f => (string)f.Attribute("uid") == filterUid.ToString()).Element("Table");
            return urgencies.Select(u => (int)table.Attribute(u)).ToArray();
        }

        /// <summary>A mobile gateway that holds three IMO problem terms.</summary>
        public static MobileGatewayStandIn ImoGateway()
        {
            // Started with the key "imo-key"; a search signed in with any other key is refused.
            MobileGatewayStandIn gateway = MobileGatewayStandIn.Start("imo-key");
            gateway.AddTerm(1001, "Type 2 diabetes mellitus without complications", "E11.9", "250.00", 0.105m, "19");
            gateway.AddTerm(1002, "Type 2 diabetes mellitus with hyperglycemia", "E11.65", "250.80", 0.302m, "18");
            gateway.AddTerm(1003, "Essential hypertension", "I10", "401.9", null, null);
            return gateway;
        }

        /// <summary>The search of the composition root for a client signed in to the gateway with apiKey.</summary>
        public static IMODiagnosisSearchUtility ImoSearch(MobileGatewayStandIn gateway, string apiKey)
        {
            // Builds its own root, then sets the process-wide client context to the gateway url,
            // the given key and a new token before resolving the search.
            CompositionRoot root = TestRoot.Create();
            ClientRuntimeContext.CurrentRuntimeContext = new ClientRuntimeContext { MobileUrl = gateway.BaseUrl, MobileAPIKey = apiKey, MobileToken = Guid.NewGuid() };
            return root.GetInstance<IMODiagnosisSearchUtility>();
        }
    }
}
