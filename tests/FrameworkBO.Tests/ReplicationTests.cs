/*
 * Runs a master and a cache database side by side, each built by TestRoot.Create, with the
 * master's replication service hosted over HTTP on a free loopback port. The cache side's
 * ReplicationScheduler or ReplicationMaintenanceTask is resolved from the cache root and given a
 * PRMServerPairContext that joins both databases. Long-running tasks go on a background thread
 * through Pair.Start. Any exception they end with is kept in Pair.Error and added to assertion
 * messages, while WaitFor polls for rows to arrive or vanish. FlakyMaster swaps in a service type
 * whose version check fails first; it uses static state, so the test that uses it resets that
 * state first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ApplicationServer;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Replication;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Replication between two databases of one run: the master's replication service is hosted on
    /// 127.0.0.1, the cache server's tasks come from the cache's composition root.
    /// </summary>
    public class ReplicationTests
    {
        /// <summary>
        /// The scheduler keeps running across both checks: the person made on the master must reach
        /// the cache, and then the person made on the cache must reach the master. A one-second
        /// trigger lets later passes happen within WaitFor's 60 seconds.
        /// </summary>
        [Fact]
        public void SchedulerPassCarriesRowsBothWays()
        {
            using (var pair = new Pair())
            {
                pair.AddMachine(replicateEverything: true, triggerSeconds: 1, enableDownload: false);
                Guid madeOnMaster = AddPerson(pair.Master, "Master", false);
                var scheduler = pair.CacheRoot.GetInstance<ReplicationScheduler>();
                Thread thread = pair.Start(scheduler);
                try
                {
                    // The message carries pair.Error, so a scheduler that died on its thread shows
                    // its exception instead of only a timeout.
                    Assert.True(WaitFor(() => HasPerson(pair.Cache, madeOnMaster)), "download: " + pair.Error);
                    Guid madeOnCache = AddPerson(pair.Cache, "Cache", false);
                    Assert.True(WaitFor(() => HasPerson(pair.Master, madeOnCache)), "upload: " + pair.Error);
                }
                finally
                {
                    pair.Stop(scheduler, thread);
                }
            }
        }

        /// <summary>
        /// The scheduler is expected to end by itself once the master marks its machine row
        /// Inactive, and not through Cancel.
        /// </summary>
        [Fact]
        public void SchedulerEndsWhenTheMasterMakesItsMachineInactive()
        {
            using (var pair = new Pair())
            {
                Guid machine = pair.AddMachine(replicateEverything: true, triggerSeconds: 1, enableDownload: false);
                Guid first = AddPerson(pair.Master, "First", false);
                var scheduler = pair.CacheRoot.GetInstance<ReplicationScheduler>();
                Thread thread = pair.Start(scheduler);
                try
                {
                    Assert.True(WaitFor(() => HasPerson(pair.Cache, first)), "first pass: " + pair.Error);
                    // The change is made through the master's own context, as an administrator's
                    // edit would be; the scheduler sees it only on its next pass.
                    using (ObjectContext context = pair.Master.GetObjectContext("test", true))
                    {
                        new ListCacheMachineFactory(context).FindObject(machine).Inactive = true;
                        context.SaveChanges();
                    }

                    // Join returns false if the thread is still alive after 60 seconds, which
                    // would mean the scheduler kept running.
                    Assert.True(thread.Join(60000), "the scheduler went on after the master refused its machine");
                    // IsExceptionOfType is used rather than a direct type check, so the expected
                    // NotAuthenticatedException may sit inside whatever the scheduler threw.
                    Assert.True(PRMReplicationUtil.IsExceptionOfType(pair.Error, typeof(NotAuthenticatedException)), "ended with: " + pair.Error);
                }
                finally
                {
                    // Pair.Stop is not used here because it asserts that Error is null, and this
                    // test expects an error; setting Cancel only makes sure a thread still running
                    // ends.
                    scheduler.Cancel = true;
                }
            }
        }

        [Fact]
        public void ForceReplicationNowRunsThePassAtOnce()
        {
            using (var pair = new Pair())
            {
                // With a 600-second trigger, no second pass can happen inside WaitFor's 60-second
                // window unless it is forced.
                pair.AddMachine(replicateEverything: true, triggerSeconds: 600, enableDownload: false);
                Guid first = AddPerson(pair.Master, "First", false);
                var scheduler = pair.CacheRoot.GetInstance<ReplicationScheduler>();
                Thread thread = pair.Start(scheduler);
                try
                {
                    Assert.True(WaitFor(() => HasPerson(pair.Cache, first)), "first pass: " + pair.Error);
                    Guid second = AddPerson(pair.Master, "Second", false);
                    // The forced pass must carry both the new person and the deletion of the
                    // first.
                    DeletePerson(pair.Master, first);

                    // This is the same static call Pair.Stop uses to wake a waiting scheduler;
                    // here it is called without Cancel, so a full pass runs.
                    ReplicationScheduler.ForceReplicationNow(pair.Cache);

                    Assert.True(WaitFor(() => HasPerson(pair.Cache, second) && !HasPerson(pair.Cache, first)), "forced pass: " + pair.Error);
                }
                finally
                {
                    pair.Stop(scheduler, thread);
                }
            }
        }

        [Fact]
        public void PurgeRemovesFromTheCacheThePatientsTheMasterNoLongerAssigns()
        {
            using (var pair = new Pair())
            {
                // With ReplicateEverything off, only the patients assigned to this machine in
                // AssignPatient are replicated, and the machine's PurgeObjectInterval is 24.
                Guid machine = pair.AddMachine(replicateEverything: false, triggerSeconds: 1, enableDownload: false, purgeHours: 24);
                Guid gone = AddPerson(pair.Master, "Gone", true);
                Guid kept = AddPerson(pair.Master, "Kept", true);
                Guid later = AddPerson(pair.Master, "Later", true);
                // "gone" and "later" share the same action value and differ only in purge date:
                // two days past against one day ahead. The test expects only "gone" to be removed,
                // so the date decides between them.
                pair.AssignPatient(machine, gone, 2, DateTime.UtcNow.AddDays(-2));
                pair.AssignPatient(machine, kept, 0, DateTime.UtcNow);
                pair.AssignPatient(machine, later, 2, DateTime.UtcNow.AddDays(1));
                var scheduler = pair.CacheRoot.GetInstance<ReplicationScheduler>();
                Thread thread = pair.Start(scheduler);
                try
                {
                    // A missing "gone" alone could also mean it was never copied; the checks below
                    // and the master check show the outcome in full.
                    Assert.True(WaitFor(() => HasPerson(pair.Cache, kept) && HasPerson(pair.Cache, later) && !HasPerson(pair.Cache, gone)), "purge: " + pair.Error);
                    // The patient rows are checked as well, not only the person rows that
                    // HasPerson looks at.
                    using (ObjectContext context = pair.Cache.GetObjectContext("test", true))
                    {
                        Assert.Null(new PatientFactory(context).FindObject(gone));
                        Assert.NotNull(new PatientFactory(context).FindObject(kept));
                        Assert.NotNull(new PatientFactory(context).FindObject(later));
                    }
                    // The purge acts only on the cache, so the master still holds the person.
                    Assert.True(HasPerson(pair.Master, gone));
                }
                finally
                {
                    pair.Stop(scheduler, thread);
                }
            }
        }

        [Fact]
        public void MaintenanceStartDownloadBringsTheMastersExportInPieces()
        {
            using (var pair = new Pair())
            {
                // The task is called directly on the test thread, so the 600-second trigger never
                // comes into play.
                Guid machine = pair.AddMachine(replicateEverything: true, triggerSeconds: 600, enableDownload: true);
                Guid exported = AddPerson(pair.Master, "Exported", true);
                // The small MaxCompressedFileSize of 300 makes the master split its export into
                // more than one piece.
                pair.SetMasterSetting("Replication.MaxCompressedFileSize", "<tables><MaxSize Sequence=\"0\" value=\"300\" /></tables>");
                using (var ru = new ReplicationUtilities())
                {
                    ru.SetGlobalReplicationComplete(pair.Cache, Environment.MachineName, machine);
                }
                var task = pair.CacheRoot.GetInstance<ReplicationMaintenanceTask>();

                // The parameters are the machine's uid and the action name. The call returns only
                // when the download has finished.
                object result = task.Start(new object[] { machine, "StartDownload" }, new IContext[] { pair.Servers });

                // 0L is the result this test treats as a completed download.
                Assert.Equal(0L, result);
                Assert.True(HasPerson(pair.Cache, exported));
                using (ObjectContext context = pair.Cache.GetObjectContext("test", true))
                {
                    Assert.NotNull(new PatientFactory(context).FindObject(exported));
                }
                // No .7z pieces may remain in the machine's export directory once they have been
                // loaded.
                Assert.Empty(Directory.GetFiles(ReplicationConfigUtil.GetExportDirectoryName(machine.ToString()), "*.7z*"));
                using (var ru = new ReplicationUtilities())
                {
                    // After a completed download, no start time is left in the stored download
                    // file info.
                    ru.LoadDownloadFileInfo(pair.Cache, Environment.MachineName, machine, out DateTime? started, out string pieces);
                    Assert.Null(started);
                }
            }
        }

        /// <summary>
        /// No AddMachine call is made here, so the master has no row for this machine name. Start
        /// runs on the test thread, so its exception reaches Assert.Throws directly.
        /// </summary>
        [Fact]
        public void SchedulerStartRefusesAMachineTheMasterDoesNotKnow()
        {
            using (var pair = new Pair())
            {
                var scheduler = pair.CacheRoot.GetInstance<ReplicationScheduler>();

                Assert.Throws<NotAuthenticatedException>(() => scheduler.Start(new object[0], new IContext[] { pair.Servers }));
            }
        }

        [Fact]
        public void MaintenanceTaskGoesOnWhenItsVersionCheckSucceedsOnRetry()
        {
            // Both fields are static and outlive any one test, so they are reset before the Pair
            // is built.
            FlakyMaster.FailuresLeft = 1;
            FlakyMaster.StartTimeAsked.Reset();
            // The true argument is the versionCheck flag passed to PRMServerPairContext, so the
            // task checks versions against FlakyMaster.
            using (var pair = new Pair(typeof(FlakyMaster), true))
            {
                Guid machine = pair.AddMachine(replicateEverything: true, triggerSeconds: 600, enableDownload: true);
                var task = pair.CacheRoot.GetInstance<ReplicationMaintenanceTask>();
                Thread thread = pair.Start(task, new object[] { machine });
                try
                {
                    // The event is set only when the task asks the master for its maintenance
                    // start time, which it can do only after getting past the version check that
                    // failed once.
                    Assert.True(FlakyMaster.StartTimeAsked.WaitOne(30000), "the task ended after its version check: " + pair.Error);
                }
                finally
                {
                    // The task is cancelled whether or not the event was seen, so the background
                    // thread does not outlive the test.
                    task.Cancel = true;
                    Assert.True(thread.Join(30000));
                }
                // A failed first check must not leave an error behind, so the task carried on
                // rather than ending.
                Assert.Null(pair.Error);
            }
        }

        /// <summary>The master's service, whose version check fails as often as FailuresLeft says first.</summary>
        public class FlakyMaster : ReplicationUtilities, IReplicationUtilities
        {
            /// <summary>
            /// The service host is given only a type, not an instance, so the test reaches the
            /// service through static fields. With FailuresLeft set to 1, the first call decrements
            /// it to 0 and throws; the second call decrements it to -1 and passes on.
            /// </summary>
            internal static int FailuresLeft;
            internal static readonly ManualResetEvent StartTimeAsked = new ManualResetEvent(false);

            /// <summary>
            /// This is an explicit interface implementation. The unqualified call at its end
            /// therefore binds to the inherited ReplicationUtilities.DoVersionCheck and does not
            /// recurse.
            /// </summary>
            void IReplicationUtilities.DoVersionCheck(DBContext prmDatabase, string machineName, bool isCacheServer, string businessObjectVersion, string frameworkVersion, string prmDBVersion)
            {
                if (Interlocked.Decrement(ref FailuresLeft) >= 0)
                {
                    throw new InvalidOperationException("The master is busy.");
                }
                DoVersionCheck(prmDatabase, machineName, isCacheServer, businessObjectVersion, frameworkVersion, prmDBVersion);
            }

            /// <summary>
            /// The event is set before the real lookup runs, so the test is released even if the
            /// lookup itself fails.
            /// </summary>
            void IReplicationUtilities.LoadMaintenanceTaskStartTime(DBContext prmDatabase, string machineName, Guid cacheMachineUid, out DateTime? maintenanceTaskStartTime)
            {
                StartTimeAsked.Set();
                LoadMaintenanceTaskStartTime(prmDatabase, machineName, cacheMachineUid, out maintenanceTaskStartTime);
            }
        }

        /// <summary>
        /// The person and, if asked for, the patient are created with the same PersonUid and saved
        /// together. The last name doubles as the medical record number.
        /// </summary>
        private static Guid AddPerson(DBContext db, string lastName, bool isPatient)
        {
            using (ObjectContext context = db.GetObjectContext("test", true))
            {
                Person person = new PersonFactory(context).CreateObject();
                person.FirstName = "Test";
                person.LastName = lastName;
                if (isPatient)
                {
                    Patient patient = new PatientFactory(context).CreateObject(person.PersonUid);
                    patient.MedicalRecordNumber = lastName;
                }
                context.SaveChanges();
                return person.PersonUid;
            }
        }

        private static void DeletePerson(DBContext db, Guid personUid)
        {
            using (ObjectContext context = db.GetObjectContext("test", true))
            {
                new PersonFactory(context).FindObject(personUid).Delete();
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Opens its own context on each call, since WaitFor calls it over and over while another
        /// thread writes.
        /// </summary>
        private static bool HasPerson(DBContext db, Guid personUid)
        {
            using (ObjectContext context = db.GetObjectContext("test", true))
            {
                return new PersonFactory(context).FindObject(personUid) != null;
            }
        }

        /// <summary>
        /// Polls every 200 ms for up to 60 seconds and then tries one last time, so a condition met
        /// right at the deadline still returns true.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < until)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return condition();
        }

        /// <summary>A master and a cache database, each with its composition root, and the master's service.</summary>
        private sealed class Pair : IDisposable
        {
            /// <summary>
            /// The host serves the master's service at the URI built in the constructor until
            /// Dispose.
            /// </summary>
            private readonly ReplicationServiceHost _host;

            /// <summary>
            /// The cache's server context uses port 8731. The master's context uses the free port
            /// and the URI the host listens on, which is how the cache side reaches the master.
            /// </summary>
            public Pair(Type serviceType = null, bool versionCheck = false)
            {
                MasterRoot = TestRoot.Create();
                CacheRoot = TestRoot.Create();
                Master = (DBContext)MasterRoot.DBContext;
                Cache = (DBContext)CacheRoot.DBContext;
                // FreePort lets the system pick an unused loopback port and then releases it, so
                // the host can bind to it.
                int port = FreePort();
                string uri = "http://127.0.0.1:" + port + "/ReplicationUtilities";
                _host = new ReplicationServiceHost(serviceType ?? typeof(ReplicationUtilities), uri);
                Servers = new PRMServerPairContext(
                    new PRMServerContext(TestRoot.Server, 8731) { PrmDatabase = Cache },
                    new PRMServerContext(TestRoot.Server, port) { PrmDatabase = Master, GetURI = uri },
                    versionCheck);
            }

            public CompositionRoot MasterRoot { get; }

            public CompositionRoot CacheRoot { get; }

            public DBContext Master { get; }

            public DBContext Cache { get; }

            public PRMServerPairContext Servers { get; }

            /// <summary>What a task started on a thread ended with, if it failed.</summary>
            public Exception Error { get; private set; }

            /// <summary>The master's row of this machine, as the master's administrator makes it.</summary>
            public Guid AddMachine(bool replicateEverything, int triggerSeconds, bool enableDownload, int purgeHours = 0)
            {
                using (ObjectContext context = Master.GetObjectContext("test", true))
                {
                    ListCacheMachine machine = new ListCacheMachineFactory(context).CreateObject();
                    machine.Name = Environment.MachineName;
                    machine.ReplicationMode = ListCacheMachine.ReplicationModes.Normal;
                    machine.ReplicateEverything = replicateEverything;
                    machine.TriggerReplicationSeconds = triggerSeconds;
                    machine.PurgeObjectInterval = purgeHours;
                    machine.EnableDownload = enableDownload;
                    machine.Inactive = false;
                    context.SaveChanges();
                    return machine.CacheMachineUid;
                }
            }

            /// <summary>
            /// Action and CurrentAction are both set to the given value.
            /// </summary>
            public void AssignPatient(Guid cacheMachineUid, Guid patientUid, short action, DateTime purgeDate)
            {
                using (ObjectContext context = Master.GetObjectContext("test", true))
                {
                    ReplicationCacheMachinePatient assigned = new ReplicationCacheMachinePatientFactory(context).CreateObject();
                    assigned.CacheMachineUid = cacheMachineUid;
                    assigned.PatientUid = patientUid;
                    assigned.Action = action;
                    assigned.CurrentAction = action;
                    assigned.PurgeDate = purgeDate;
                    context.SaveChanges();
                }
            }

            /// <summary>
            /// Updates the setting row with this name, or creates it if the master has none yet.
            /// </summary>
            public void SetMasterSetting(string name, string xml)
            {
                using (ObjectContext context = Master.GetObjectContext("test", true))
                {
                    ReplicationSettings setting = new ReplicationSettingsFactory(context).FindFirst("Name = {0}", name);
                    if (setting == null)
                    {
                        setting = new ReplicationSettingsFactory(context).CreateObject();
                        setting.Name = name;
                    }
                    setting.XmlValue = xml;
                    context.SaveChanges();
                }
            }

            /// <summary>
            /// The thread is a background thread, so one that never ends cannot keep the test
            /// process alive. An exception is caught into Error instead of ending the process.
            /// </summary>
            public Thread Start(IServiceTask task, object[] parameters = null)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        task.Start(parameters ?? new object[0], new IContext[] { Servers });
                    }
                    catch (Exception exception)
                    {
                        Error = exception;
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                return thread;
            }

            /// <summary>Cancels the scheduler and wakes it, as the program's stop does.</summary>
            public void Stop(ReplicationScheduler scheduler, Thread thread)
            {
                scheduler.Cancel = true;
                ReplicationScheduler.ForceReplicationNow(Cache);
                Assert.True(thread.Join(60000), "the scheduler did not stop");
                Assert.Null(Error);
            }

            /// <summary>
            /// The host is disposed before the roots whose databases its service uses.
            /// </summary>
            public void Dispose()
            {
                _host.Dispose();
                MasterRoot.Dispose();
                CacheRoot.Dispose();
            }

            private static int FreePort()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }
        }
    }
}
