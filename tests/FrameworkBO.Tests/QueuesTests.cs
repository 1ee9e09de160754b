/*
 * Checks the appointment queue service, the UI and Dx tile configuration services and the Rx
 * workflow service, each on a fresh root from TestRoot.Create. Queue tests share SeedQueue: it
 * books two appointments on one calendar on the day Day, one for the next day and one on another
 * calendar. Only the early booking gets a room, a check-in, a visit, an account and eligibility
 * requests, so the two day rows differ in every joined field. UI configuration tests seed three
 * configurations of two data types, one of them inactive, all stamped with Stamp. The Rx tests
 * seed seven prescriptions whose provider, patient and flags decide which ones reach the queue.
 * Writes and reads use separately named contexts from the same root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.AppointmentQueue;
using AppService.Core.Models.Appointments;
using AppService.Core.Models.Configuration;
using AppService.Core.Models.RxWorkflow;
using AppService.Frameworks.Validation;
using ApplicationServer;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.AppointmentQueue;
using cyviRix.FrameworkBO.Interfaces.AppointmentQueue;
using cyviRix.FrameworkBO.Interfaces.Configuration;
using cyviRix.FrameworkBO.Interfaces.RxWorkflow;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>Appointment queue, UI and Dx-tile configurations and the Rx workflow queue, from the program's root.</summary>
    public class QueuesTests
    {
        /// <summary>
        /// Every queue time is derived from this midnight by adding hours. For example, 9 hours
        /// gives the early start and 8.75 gives its 8:45 check-in.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        #region Appointment queue

        /// <summary>
        /// Holds the root, the queue service and the uids SeedQueue creates, so that tests can
        /// build requests and check rows against them.
        /// </summary>
        private sealed class Queue
        {
            public CompositionRoot Root;
            public IAppointmentQueueService Service;
            public Guid Calendar, Scheduled, CheckedIn, Room1, Room2, Account, Early, Late, Tomorrow, OtherCalendar;

            public ObjectContext Context() => Root.DBContext.GetObjectContext("test");
        }

        /// <summary>
        /// Jane Doe at 9:00 (checked in to room 1, a visit note, an account, eligibility requests) and
        /// Bob Adams at 10:00 on one calendar; Jane again tomorrow; Bob at 11:00 on another calendar.
        /// </summary>
        private static Queue SeedQueue()
        {
            var q = new Queue { Root = TestRoot.Create() };
            q.Service = q.Root.GetInstance<IAppointmentQueueService>();
            using (ObjectContext oc = q.Context())
            {
                ListCalendar calendar = new ListCalendarFactory(oc).CreateObject();
                calendar.Name = "Exam rooms";
                // Stored as the enum's integer; the queue reports it back as the name "Resource".
                calendar.ScheduleType = (int)ScheduleTypes.Resource;
                q.Calendar = calendar.CalendarUid;
                // No calendar row exists for this uid. Only one appointment points at it, which
                // lets calendar filters be seen excluding it.
                q.OtherCalendar = Guid.NewGuid();
                ListAppointmentStatus scheduled = new ListAppointmentStatusFactory(oc).CreateObject();
                scheduled.Name = "Scheduled";
                q.Scheduled = scheduled.AppointmentStatusUid;
                ListAppointmentStatus checkedIn = new ListAppointmentStatusFactory(oc).CreateObject();
                checkedIn.Name = "Checked In";
                q.CheckedIn = checkedIn.AppointmentStatusUid;
                ListRoom room1 = new ListRoomFactory(oc).CreateObject();
                // Only room 1 gets a type, and the early row reports it as 2.
                room1.RoomType = 2;
                q.Room1 = room1.RoomUid;
                q.Room2 = new ListRoomFactory(oc).CreateObject().RoomUid;

                Person jane = new PersonFactory(oc).CreateObject();
                jane.FirstName = "Jane";
                jane.LastName = "Doe";
                jane.Birthdate = (NeoDate)new DateTime(1980, 5, 17);
                Person bob = new PersonFactory(oc).CreateObject();
                bob.FirstName = "Bob";
                bob.LastName = "Adams";

                q.Early = Book(oc, jane, q.Calendar, q.CheckedIn, Day.AddHours(9));
                // Book returns only the uid, so the appointment is fetched from the same context
                // to set its room and check-in time.
                Appointment early = new AppointmentFactory(oc).FindObject(q.Early);
                early.RoomUid = q.Room1;
                early.CheckinDateTime = Day.AddHours(8.75);
                q.Late = Book(oc, bob, q.Calendar, q.Scheduled, Day.AddHours(10));
                q.Tomorrow = Book(oc, jane, q.Calendar, q.Scheduled, Day.AddDays(1).AddHours(9));
                // The returned uid is discarded. This booking counts only in the status-only
                // query, which finds three scheduled rows: Late, Tomorrow and this one.
                Book(oc, bob, q.OtherCalendar, q.Scheduled, Day.AddHours(11));

                // An account with a collection status and an alert, linked through the visit,
                // gives the early row its account id and a true CollectionAlerted.
                Account account = new AccountFactory(oc).CreateObject();
                account.CollectionStatusUid = Guid.NewGuid();
                account.CollectionAlerted = true;
                q.Account = account.AccountUid;
                ListClinicalNoteType noteType = new ListClinicalNoteTypeFactory(oc).CreateObject();
                noteType.Name = "Office visit";
                // The visit ties the early appointment to the patient, account and note type,
                // which produces its single note summary.
                Visit visit = new VisitFactory(oc).CreateObject();
                visit.AppointmentUid = q.Early;
                visit.PatientUid = jane.PersonUid;
                visit.AccountUid = account.AccountUid;
                visit.ClinicalNoteTypeUid = noteType.ClinicalNoteTypeUid;
                visit.VisitDate = (NeoDate)Day;

                ListEligibilityStatus active = new ListEligibilityStatusFactory(oc).CreateObject();
                // ANSI code "1" on the status becomes the row's EligibilityStatus of 1, which the
                // note generator treats as active coverage.
                active.ANSICode = "1";
                // Seven days old against one day for the next request, so only the latest is used.
                // The row shows S9, never OLD.
                EligibilityRequest older = new EligibilityRequestFactory(oc).CreateObject();
                older.AppointmentUid = q.Early;
                older.RequestDate = Day.AddDays(-7);
                older.SubscriberID = "OLD";
                EligibilityRequest latest = new EligibilityRequestFactory(oc).CreateObject();
                latest.AppointmentUid = q.Early;
                latest.RequestDate = Day.AddDays(-1);
                latest.EligibilityStatusUid = active.EligibilityStatusUid;
                latest.MemberID = "M1";
                latest.SubscriberID = "S9";
                // The member id M1 differs from subscriber S9, and a payer code is set, so both
                // the mismatch line and the contact line appear in the note.
                latest.OtherPayerTypeCode = "MB";
                oc.SaveChanges();
            }
            return q;
        }

        private static Guid Book(ObjectContext oc, Person patient, Guid calendar, Guid status, DateTime start)
        {
            Appointment appointment = new AppointmentFactory(oc).CreateObject();
            appointment.PatientUid = patient.PersonUid;
            appointment.CalendarUid = calendar;
            appointment.AppointmentStatusUid = status;
            appointment.StartDateTime = start;
            return appointment.AppointmentUid;
        }

        /// <summary>
        /// One calendar, with Day as both the start and end date, sorted ascending by appointment
        /// time: the early and late bookings and nothing else.
        /// </summary>
        private static AppointmentQueueRequestDto DayOf(Queue q)
        {
            return new AppointmentQueueRequestDto { CalendarIds = new List<Guid> { q.Calendar }, StartDate = Day, EndDate = Day, IsSortAscending = true, SortType = "Appointment Time" };
        }

        [Fact]
        public void ListsTheQueueOfACalendarDayWithNotesAccountsAndEligibility()
        {
            Queue q = SeedQueue();

            CommandResult<AppointmentQueueDetailListDto> result = q.Service.GetAppointments(q.Context(), DayOf(q), 50);

            Assert.True(result.IsSuccess);
            Assert.False(result.Value.MoreAppointmentsAvailable);
            // Early at 9:00 precedes Late at 10:00. Tomorrow's booking falls outside the date
            // range, and the 11:00 booking is on another calendar.
            Assert.Equal(new[] { q.Early, q.Late }, result.Value.Details.Select(d => d.AppointmentId));
            AppointmentQueueDetailDto early = result.Value.Details[0];
            Assert.Equal(Day.AddHours(9), early.AppointmentTime);
            Assert.Equal(q.CheckedIn, early.AppointmentStatusId);
            Assert.Equal(Day.AddHours(8.75), early.CheckInTime);
            Assert.Null(early.DischargeTime);
            Assert.Equal(new DateTime(1980, 5, 17), early.DateOfBirth);
            Assert.Equal(q.Room1, early.RoomId);
            Assert.Equal(2, early.RoomType);
            // Occupancy is 1 when a room is set and 0 for the late row, which has none.
            Assert.Equal(1, early.RoomOccupancyStatus);
            Assert.Equal("Resource", early.ScheduleType);
            Assert.Equal(q.Account, early.AccountId);
            Assert.True(early.CollectionAlerted);
            VisitNoteSummaryDto note = Assert.Single(early.VisitNoteSummaries);
            Assert.Equal("Doe, Jane", note.PatientName);
            Assert.Equal("Office visit", note.ClinicalNoteType);
            Assert.Equal(Day, note.VisitDate);
            Assert.Equal(1, early.EligibilityStatus);
            Assert.Equal("S9", early.EligibilitySubscriberID);
            // Layout: the active-coverage preamble, a blank line, the mismatch sentence, a blank
            // line, the contact text, a newline, then the payer code followed by its description.
            Assert.Equal("Eligibility Active Coverage" + Environment.NewLine + Environment.NewLine
                + "Plan Member ID (M1) does not match eligibility Subscriber ID (S9)." + Environment.NewLine + Environment.NewLine
                + AppointmentQueueService.EligibilityNote_indicatescontact + Environment.NewLine + "MB Medicare Part B", early.EligibilityNote);

            AppointmentQueueDetailDto late = result.Value.Details[1];
            Assert.Null(late.RoomId);
            Assert.Equal(0, late.RoomOccupancyStatus);
            Assert.Null(late.AccountId);
            Assert.Null(late.CollectionAlerted);
            Assert.Null(late.EligibilityStatus);
            Assert.Null(late.EligibilityNote);
            // Rows without visits, accounts or eligibility get null fields, including a null list
            // rather than an empty one.
            Assert.Null(late.VisitNoteSummaries);
        }

        [Fact]
        public void QueueFiltersSortsAndFlagsRowsPastTheLimit()
        {
            Queue q = SeedQueue();

            // A limit of 1 keeps the earliest row and sets MoreAppointmentsAvailable because a
            // second row exists.
            AppointmentQueueDetailListDto limited = q.Service.GetAppointments(q.Context(), DayOf(q), 1).Value;
            Assert.Equal(q.Early, Assert.Single(limited.Details).AppointmentId);
            Assert.True(limited.MoreAppointmentsAvailable);

            AppointmentQueueRequestDto descending = DayOf(q);
            descending.IsSortAscending = false;
            Assert.Equal(new[] { q.Late, q.Early }, q.Service.GetAppointments(q.Context(), descending, 50).Value.Details.Select(d => d.AppointmentId));

            AppointmentQueueRequestDto byName = DayOf(q);
            byName.SortType = "Patient Name";
            // Sorting by name puts Adams before Doe, so Late comes first even in ascending order.
            Assert.Equal(new[] { q.Late, q.Early }, q.Service.GetAppointments(q.Context(), byName, 50).Value.Details.Select(d => d.AppointmentId));

            // With no calendar or dates, only the status filter applies, across all days and
            // calendars.
            var scheduledAnyDay = new AppointmentQueueRequestDto { AppointmentStatusIds = new List<Guid> { q.Scheduled }, IsSortAscending = true, SortType = "Appointment Time" };
            Assert.Equal(3, q.Service.GetAppointments(q.Context(), scheduledAnyDay, 50).Value.Details.Count);

            // A room filter alone, without a SortType, still finds just the early booking in room
            // 1.
            var room1 = new AppointmentQueueRequestDto { RoomIds = new List<Guid> { q.Room1 }, IsSortAscending = true };
            Assert.Equal(q.Early, Assert.Single(q.Service.GetAppointments(q.Context(), room1, 50).Value.Details).AppointmentId);
        }

        [Fact]
        public void GetsOneQueueRowAndASuccessfulNullForAnUnknownAppointment()
        {
            Queue q = SeedQueue();

            // Fetching one row by id is not limited to Day, so tomorrow's booking is returned.
            CommandResult<AppointmentQueueDetailDto> tomorrow = q.Service.GetAppointment(q.Context(), new VisitAppointmentChangedDto { AppointmentId = q.Tomorrow });
            CommandResult<AppointmentQueueDetailDto> unknown = q.Service.GetAppointment(q.Context(), new VisitAppointmentChangedDto { AppointmentId = Guid.NewGuid() });

            Assert.Equal(Day.AddDays(1).AddHours(9), tomorrow.Value.AppointmentTime);
            // An unknown id is a success with a null value, not an error.
            Assert.True(unknown.IsSuccess);
            Assert.Null(unknown.Value);
        }

        [Fact]
        public void ChangesAnAppointmentsStatusAndRefusesUnknownIds()
        {
            Queue q = SeedQueue();
            Guid user = Guid.NewGuid();

            CommandResult<AppointmentQueueDetailDto> result = q.Service.UpdateAppointmentStatus(q.Context(),
                new AppointmentStatusUpdateRequest { appointmentId = q.Late, appointmentStatusId = q.CheckedIn, lastModifiedByUid = user, lastModifiedDate = Day.AddHours(10) });

            Assert.True(result.IsSuccess);
            Assert.Equal(q.CheckedIn, result.Value.AppointmentStatusId);
            // Read back through a new context with no SaveChanges in the test, so the stored row
            // reflects the status and the audit fields.
            Appointment stored = new AppointmentFactory(q.Context()).FindObject(q.Late);
            Assert.Equal(q.CheckedIn, stored.AppointmentStatusUid);
            Assert.Equal(user, stored.LastModifiedByUid);
            Assert.Equal(Day.AddHours(10), stored.LastModifiedDate);
            Assert.Equal("Invalid AppointmentId.", q.Service.UpdateAppointmentStatus(q.Context(),
                new AppointmentStatusUpdateRequest { appointmentId = Guid.NewGuid(), appointmentStatusId = q.CheckedIn }).GetFirstError());
            // A real appointment with an unknown status uid is refused with a status-specific
            // message.
            Assert.Equal("Invalid AppointmentStatusId.", q.Service.UpdateAppointmentStatus(q.Context(),
                new AppointmentStatusUpdateRequest { appointmentId = q.Late, appointmentStatusId = Guid.NewGuid() }).GetFirstError());
        }

        [Fact]
        public void ChangesAndClearsAnAppointmentsRoomAndRefusesAnUnknownRoom()
        {
            Queue q = SeedQueue();

            CommandResult<AppointmentQueueDetailDto> moved = q.Service.UpdateRoom(q.Context(), new AppointmentRoomUpdateRequest { appointmentId = q.Early, roomId = q.Room2 });
            CommandResult<AppointmentQueueDetailDto> refused = q.Service.UpdateRoom(q.Context(), new AppointmentRoomUpdateRequest { appointmentId = q.Early, roomId = Guid.NewGuid() });
            // The three calls run in order on separate contexts: move to room 2, refuse a random
            // room, then clear with Guid.Empty.
            CommandResult<AppointmentQueueDetailDto> cleared = q.Service.UpdateRoom(q.Context(), new AppointmentRoomUpdateRequest { appointmentId = q.Early, roomId = Guid.Empty });

            Assert.Equal(q.Room2, moved.Value.RoomId);
            Assert.Equal(1, moved.Value.RoomOccupancyStatus);
            Assert.Equal("Invalid RoomId.", refused.GetFirstError());
            Assert.Null(cleared.Value.RoomId);
            // Clearing shows null in the DTO but stores Guid.Empty on the appointment.
            Assert.Equal(Guid.Empty, new AppointmentFactory(q.Context()).FindObject(q.Early).RoomUid);
        }

        /// <summary>
        /// Each case keeps one condition from holding. Status 6 is not active coverage. "A1"
        /// matches "a1" without regard to case, and the payer code is empty. A blank subscriber
        /// with no payer code has nothing to report.
        /// </summary>
        [Theory]
        [InlineData(6, "A1", "B2", "MB")]
        [InlineData(1, "A1", "a1", "")]
        [InlineData(1, "A1", "", null)]
        public void WritesNoEligibilityNoteWithoutActiveCoverageAndSomethingToReport(int? status, string member, string subscriber, string payerCode)
        {
            Assert.Null(AppointmentQueueService.GenerateEligibilityNote(status, member, subscriber, payerCode));
        }

        [Fact]
        public void EligibilityNoteReportsABlankSubscriberOnlyWithAPayerCodeAndDescribesKnownCodes()
        {
            string twoLines = Environment.NewLine + Environment.NewLine;
            string contact = twoLines + AppointmentQueueService.EligibilityNote_indicatescontact + Environment.NewLine;

            // The member "a1" is written as "A1" in the note, and the subscriber " " appears as
            // "()". Payer code "12" is followed by its description.
            Assert.Equal(AppointmentQueueService.EligibilityNote_preamble + twoLines + "Plan Member ID (A1) does not match eligibility Subscriber ID ()." + contact
                + "12 Medicare Secondary Working Aged Beneficiary or Spouse with Employer Group Health Plan",
                AppointmentQueueService.GenerateEligibilityNote(1, "a1", " ", "12"));
            // Matching ids with the unknown code "zz" leave only the preamble and contact text,
            // with nothing after the final newline.
            Assert.Equal(AppointmentQueueService.EligibilityNote_preamble + contact, AppointmentQueueService.GenerateEligibilityNote(1, "A1", "a1", "zz"));
        }

        #endregion

        #region UI and Dx-tile configuration

        /// <summary>
        /// The LastModifiedDate on every seeded configuration, and the base for the stale-save
        /// check.
        /// </summary>
        private static readonly DateTime Stamp = new DateTime(2026, 1, 5, 8, 0, 0);

        private static Guid UiConfig(ObjectContext oc, string name, int dataType, bool inactive, string data)
        {
            ListUIConfiguration config = new ListUIConfigurationFactory(oc).CreateObject();
            config.Name = name;
            config.DataTypeId = dataType;
            config.Inactive = inactive;
            config.Data = data;
            config.LastModifiedDate = Stamp;
            return config.UIConfigurationUid;
        }

        /// <summary>
        /// Seeds "Front desk" as data type 0 and active, "Charts" as type 1, and "Old layout" as
        /// type 0 but inactive.
        /// </summary>
        private static CompositionRoot SeedUiConfigs(out Guid frontDesk, out Guid charts)
        {
            CompositionRoot root = TestRoot.Create();
            using (ObjectContext oc = root.DBContext.GetObjectContext("seed"))
            {
                frontDesk = UiConfig(oc, "Front desk", 0, false, "{\"columns\":[\"Name\",\"Time\"]}");
                charts = UiConfig(oc, "Charts", 1, false, "{\"columns\":[]}");
                UiConfig(oc, "Old layout", 0, true, "{}");
                oc.SaveChanges();
            }
            return root;
        }

        [Fact]
        public void ReadsAUiConfigurationAndListsThemByDataType()
        {
            CompositionRoot root = SeedUiConfigs(out Guid frontDesk, out Guid charts);
            IUIConfigurationService service = root.GetInstance<IUIConfigurationService>();
            ObjectContext oc = root.DBContext.GetObjectContext("test");

            UIConfigurationDto config = service.GetConfig(oc, frontDesk).Value;

            Assert.Equal("Front desk", config.Name);
            // Data comes back as a JObject, so the stored JSON can be indexed. Here columns[1] is
            // "Time".
            Assert.Equal("Time", (string)config.Data["columns"][1]);
            // An unknown uid returns a successful empty DTO whose Pk is Guid.Empty.
            Assert.Equal(Guid.Empty, service.GetConfig(oc, Guid.NewGuid()).Value.Pk);
            // "PRE" lists data type 0 without the inactive layout. The lowercase "fnd" finds the
            // type 1 configuration, so the code's case does not matter.
            Assert.Equal(new[] { "Front desk" }, service.GetAllConfigs(oc, "PRE").Value.Select(c => c.Name));
            Assert.Equal(new[] { charts }, service.GetAllConfigs(oc, "fnd").Value.Select(c => c.Pk));
            // The name argument is a pattern, so "front%" matches "Front desk".
            Assert.Equal(new[] { frontDesk }, service.GetUIConfigurationList(oc, "PRE", "front%").Select(c => c.Pk));
        }

        [Fact]
        public void SavesAUiConfigurationUnlessChangedMeanwhileOrUnknown()
        {
            CompositionRoot root = SeedUiConfigs(out Guid frontDesk, out _);
            IUIConfigurationService service = root.GetInstance<IUIConfigurationService>();
            UIConfigurationDto config = service.GetConfig(root.DBContext.GetObjectContext("read"), frontDesk).Value;
            config.Data = JObject.Parse("{\"columns\":[\"Room\"]}");

            CommandResult<UIConfigurationDto> saved = service.Save(root.DBContext.GetObjectContext("save"), config);

            Assert.True(saved.IsSuccess);
            Assert.Equal("Room", (string)service.GetConfig(root.DBContext.GetObjectContext("check"), frontDesk).Value.Data["columns"][0]);
            // A date five minutes before Stamp no longer matches the stored row, and the save is
            // refused as a concurrent change.
            config.LastModifiedDate = Stamp.AddMinutes(-5);
            Assert.Equal("UI Configuration has been changed by another user.", service.Save(root.DBContext.GetObjectContext("stale"), config).GetFirstError());
            config.Pk = Guid.NewGuid();
            Assert.Equal("UI Configuration Pk is invalid", service.Save(root.DBContext.GetObjectContext("unknown"), config).GetFirstError());
        }

        [Fact]
        public void SavesAUiConfigurationUnderANewNameOnly()
        {
            CompositionRoot root = SeedUiConfigs(out _, out Guid charts);
            IUIConfigurationService service = root.GetInstance<IUIConfigurationService>();
            var user = new CurrentUserDto { UserUid = Guid.NewGuid() };
            UIConfigurationDto config = service.GetConfig(root.DBContext.GetObjectContext("read"), charts).Value;
            config.Name = "Charts (mine)";

            // SaveAs stores a new row under the edited name instead of overwriting the one that
            // was read.
            CommandResult<UIConfigurationDto> copy = service.SaveAs(user, root.DBContext.GetObjectContext("save"), config);

            Assert.NotEqual(charts, copy.Value.Pk);
            UIConfigurationDto stored = service.GetConfig(root.DBContext.GetObjectContext("check"), copy.Value.Pk).Value;
            Assert.Equal("Charts (mine)", stored.Name);
            Assert.Empty(stored.Data["columns"]);
            // The copy keeps data type 1, so it appears in the "FND" list.
            Assert.Contains(copy.Value.Pk, service.GetUIConfigurationList(root.DBContext.GetObjectContext("list"), "FND").Select(c => c.Pk));
            config.Name = "Front desk";
            // "Front desk" belongs to a type 0 configuration, yet a type 1 copy may not reuse the
            // name.
            Assert.Equal("Name already exists.", service.SaveAs(user, root.DBContext.GetObjectContext("again"), config).GetFirstError());
        }

        [Fact]
        public void KeepsAUsersListOfUiConfigurations()
        {
            CompositionRoot root = SeedUiConfigs(out Guid frontDesk, out Guid charts);
            IUIConfigurationService service = root.GetInstance<IUIConfigurationService>();
            var user = new CurrentUserDto { UserUid = Guid.NewGuid() };

            service.UpdateUserList(user, root.DBContext.GetObjectContext("add"), new RelPersonUIConfigurationUpdateDto { itemToAdd = frontDesk });
            service.UpdateUserList(user, root.DBContext.GetObjectContext("add"), new RelPersonUIConfigurationUpdateDto { itemToAdd = charts });
            // Adding charts a second time still yields two distinct entries in the list read next.
            service.UpdateUserList(user, root.DBContext.GetObjectContext("add"), new RelPersonUIConfigurationUpdateDto { itemToAdd = charts });
            IList<UIConfigurationDto> both = service.GetUserList(user, root.DBContext.GetObjectContext("list")).Value;
            service.UpdateUserList(user, root.DBContext.GetObjectContext("remove"), new RelPersonUIConfigurationUpdateDto { itemsToRemove = new List<Guid> { charts } });
            IList<UIConfigurationDto> one = service.GetUserList(user, root.DBContext.GetObjectContext("list")).Value;

            Assert.Single(new RelPersonUIConfigurationFactory(root.DBContext.GetObjectContext("rows")).Find("PersonUid = {0}", user.UserUid));

            // The list is ordered by name: "Charts" comes before "Front desk" even though it was
            // added later.
            Assert.Equal(new[] { "Charts", "Front desk" }, both.Select(c => c.Name));
            Assert.Equal(new[] { frontDesk }, one.Select(c => c.Pk));
            // A user with no list gets an empty result, not an error.
            Assert.Empty(service.GetUserList(new CurrentUserDto { UserUid = Guid.NewGuid() }, root.DBContext.GetObjectContext("other")).Value);
        }

        [Fact]
        public void SavesAndReadsADxTilesItems()
        {
            CompositionRoot root = TestRoot.Create();
            IDxTileConfigurationService service = root.GetInstance<IDxTileConfigurationService>();
            Guid o1 = Guid.NewGuid(), o2 = Guid.NewGuid(), o3 = Guid.NewGuid();
            var tile = new DxTileConfigurationDto { Name = "Diabetes", Range = "E10-E14", DefaultWidth = 2, DisplayByDefault = true, observationItemIds = new List<Guid> { o1, o2 } };

            // With no Pk on the DTO, the save creates a row and returns its new key.
            Guid pk = service.SaveConfig(root.DBContext.GetObjectContext("new"), tile).Value.Pk;
            // The random uid matches nothing and is ignored, leaving one tile.
            DxTileConfigurationDto created = Assert.Single(service.GetConfigs(root.DBContext.GetObjectContext("read"), new[] { pk, Guid.NewGuid() }).Value);
            tile.Name = "Diabetes care";
            tile.observationItemIds = new List<Guid> { o2, o3 };
            // Saving the same DTO object again updates the row at pk. The name change and the item
            // list {o2, o3} replace the earlier values.
            service.SaveConfig(root.DBContext.GetObjectContext("change"), tile);
            DxTileConfigurationDto changed = Assert.Single(service.GetAllConfigs(root.DBContext.GetObjectContext("all")).Value, c => c.Pk == pk);

            Assert.NotEqual(Guid.Empty, pk);
            Assert.Equal("E10-E14", created.Range);
            Assert.True(created.DisplayByDefault);
            Assert.Equal(new[] { o1, o2 }.OrderBy(g => g), created.observationItemIds.OrderBy(g => g));
            Assert.Equal("Diabetes care", changed.Name);
            // o1 is gone after the second save, so the item links are replaced rather than added
            // to.
            Assert.Equal(new[] { o2, o3 }.OrderBy(g => g), changed.observationItemIds.OrderBy(g => g));
        }

        #endregion

        #region Rx workflow queue

        /// <summary>
        /// Base time for prescription LastModifiedDate values. The queue's oldest times are derived
        /// from it.
        /// </summary>
        private static readonly DateTime Queued = new DateTime(2026, 2, 10, 9, 0, 0);

        /// <summary>
        /// An unsent prescription in a new visit of the patient with the provider, last changed hours
        /// after Queued; ready is queued for transmission, medid its drug's First Databank MEDID.
        /// </summary>
        private static RelVisitMedication Prescription(ObjectContext oc, Person patient, Guid provider, double hours, bool ready = false, int medid = 0)
        {
            Visit visit = new VisitFactory(oc).CreateObject();
            // A null patient leaves Guid.Empty on the visit, which gives a prescription without a
            // patient.
            visit.PatientUid = patient?.PersonUid ?? Guid.Empty;
            visit.ProviderUid = provider;
            MedicationSIG medication = new MedicationSIGFactory(oc).CreateObject();
            medication.FDB_MEDID = medid;
            RelVisitMedication prescription = new RelVisitMedicationFactory(oc).CreateObject();
            prescription.VisitUid = visit.VisitUid;
            prescription.MedicationSIGUid = medication.MedicationSIGUid;
            // Only ready prescriptions get the queued-for-transmission status; the others keep
            // Guid.Empty.
            prescription.eRxStatusUid = ready ? SystemGuid.eRxQueueForTransmissionStatusUid : Guid.Empty;
            prescription.LastModifiedDate = Queued.AddHours(hours);
            return prescription;
        }

        /// <summary>
        /// Seven prescriptions. John has a ready controlled one at +2, a plain one at +1, a
        /// prescribed one and a deleted one. Ann has one at 0 and one at -1 under another provider,
        /// and one at -2 has no patient. The expected queue keeps two for John and one for Ann.
        /// </summary>
        private static CompositionRoot SeedRxQueue(out Guid provider, out Guid smith, out Guid adams)
        {
            CompositionRoot root = TestRoot.Create();
            provider = Guid.NewGuid();
            using (ObjectContext oc = root.DBContext.GetObjectContext("seed"))
            {
                Person john = new PersonFactory(oc).CreateObject();
                john.FirstName = "John";
                john.LastName = "Smith";
                john.Suffix = "Jr";
                // Forty years before the current day, so the reported age is "40" on any run date.
                john.Birthdate = (NeoDate)DateTime.Today.AddYears(-40);
                Person ann = new PersonFactory(oc).CreateObject();
                ann.FirstName = "Ann";
                ann.LastName = "Adams";
                smith = john.PersonUid;
                adams = ann.PersonUid;
                // A dispensable row with the ready prescription's MEDID and DEA class "2" makes
                // that prescription count as EPCS.
                ViewFindDispensable controlled = new ViewFindDispensableFactory(oc).CreateObject();
                controlled.MEDID = 424242;
                controlled.FederalDEAClassCode = "2";
                Prescription(oc, john, provider, 2, ready: true, medid: 424242);
                Prescription(oc, john, provider, 1);
                Prescription(oc, john, provider, 0).Prescribed = true;
                Prescription(oc, john, provider, 0).IsDelete = true;
                Prescription(oc, ann, provider, 0);
                Prescription(oc, ann, Guid.NewGuid(), -1);
                Prescription(oc, null, provider, -2);
                oc.SaveChanges();
            }
            return root;
        }

        [Fact]
        public void GroupsAProvidersRxWorkflowQueueByPatientOldestFirst()
        {
            CompositionRoot root = SeedRxQueue(out Guid provider, out Guid smith, out Guid adams);

            CommandResult<IList<RxWorkflowQueueDto>> result = root.GetInstance<IRxWorkflowService>()
                .GetRxWorkflowQueue(root.DBContext.GetObjectContext("test"), new[] { provider }, new RxWorkflowQueueSearchDto());

            // Ann's oldest item at +0 is older than John's at +1, so her group comes first.
            Assert.Equal(new Guid?[] { adams, smith }, result.Value.Select(g => g.PatientId));
            RxWorkflowQueueDto ann = result.Value[0];
            Assert.Equal("Ann Adams", ann.PatientDisplayName);
            Assert.Equal(1, ann.TotalNumberOfPrescriptions);
            Assert.False(ann.ContainsEPCSItems);
            RxWorkflowQueueDto john = result.Value[1];
            Assert.Equal("John Smith Jr", john.PatientDisplayName);
            Assert.Equal("40", john.PatientAge);
            Assert.Equal(2, john.TotalNumberOfPrescriptions);
            // Only the +2 prescription has the queued status, so one of John's two is ready.
            Assert.Equal(1, john.TotalNumberOfPrescriptionsReadyToPrescribe);
            Assert.True(john.ContainsEPCSItems);
            Assert.Equal(Queued.AddHours(1), john.OldestRxWorkflowQueuedDateTime);
            // John's items come out as the +1 plain one, then the +2 controlled one.
            Assert.Equal(new[] { false, true }, john.RxWorkflowQueueItems.Select(i => i.IsEPCS));
        }

        [Fact]
        public void RxWorkflowQueueNarrowsByKindAndPatientAndListsNothingWithoutProviders()
        {
            CompositionRoot root = SeedRxQueue(out Guid provider, out Guid smith, out Guid adams);
            IRxWorkflowService service = root.GetInstance<IRxWorkflowService>();

            // Only change and refill message filters are set, and no such messages are seeded, so
            // nothing is listed.
            IList<RxWorkflowQueueDto> messages = service.GetRxWorkflowQueue(root.DBContext.GetObjectContext("a"), new[] { provider }, new RxWorkflowQueueSearchDto { ByChangeMessages = true, ByRefillMessages = true }).Value;
            IList<RxWorkflowQueueDto> unsent = service.GetRxWorkflowQueue(root.DBContext.GetObjectContext("b"), new[] { provider }, new RxWorkflowQueueSearchDto { ByUnsentPrescriptions = true, PatientIds = new List<Guid> { adams } }).Value;
            IList<RxWorkflowQueueDto> john = service.GetRxWorkflowQueue(root.DBContext.GetObjectContext("c"), new[] { provider }, new RxWorkflowQueueSearchDto { PatientIds = new List<Guid> { smith } }).Value;
            // An empty provider list yields an empty queue, not every provider's.
            IList<RxWorkflowQueueDto> none = service.GetRxWorkflowQueue(root.DBContext.GetObjectContext("d"), new Guid[0], new RxWorkflowQueueSearchDto()).Value;

            Assert.Empty(messages);
            RxWorkflowQueueDto ann = Assert.Single(unsent);
            Assert.Equal(1, ann.TotalNumberOfPrescriptions);
            Assert.Equal(Queued, ann.OldestRxWorkflowQueuedDateTime);
            Assert.Equal(smith, Assert.Single(john).PatientId);
            Assert.Empty(none);
        }

        #endregion
    }
}
