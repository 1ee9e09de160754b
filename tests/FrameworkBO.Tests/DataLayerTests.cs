/*
 * Exercises the data layer against a database that TestRoot opens: saving with an audit entry,
 * making a child object context only when one is needed, and running a job through the host that
 * the composition root's IJobFactory creates. Each test opens its contexts in using blocks, so the
 * asserts also check what disposal closes. RecordingJob passes what it received back to the test
 * through its static Last field. The job test clears that field before it starts the host.
 */
using System;
using ApplicationServer.Interfaces.Jobs;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Extensions;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Util.DependencyResolver;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;

namespace FrameworkBO.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void SaveChangesWithAuditSavesForTheNextContext()
        {
            IDBContext db = TestRoot.OpenDatabase();
            Guid personUid;
            using (ObjectContext context = db.GetObjectContext("writer", true))
            {
                Person person = new PersonFactory(context).CreateObject();
                person.LastName = "Audit";
                personUid = person.PersonUid;
                // After the save, HasChanges must be false, so the new person was written out
                // together with the audit entry.
                context.SaveChangesWithAudit("Person", "created");
                Assert.False(context.HasChanges);
            }
            // A second, separately named context reads the row back. This proves the save reached
            // the database and not only the writer's own cache.
            using (ObjectContext context = db.GetObjectContext("reader", true))
            {
                Assert.Equal("Audit", new PersonFactory(context).FindObject(personUid).LastName);
            }
        }

        [Fact]
        public void ChildContextOnlyWhenTheContextHoldsTablesAndOnlyItIsDisposed()
        {
            IDBContext db = TestRoot.OpenDatabase();
            using (ObjectContext context = db.GetObjectContext("parent", true))
            {
                // The context was only just opened and holds nothing yet, so the wrapper is
                // expected to hand back the context itself. Disposing the wrapper must not close
                // that context.
                using (var same = context.CreateChildContextIfNecessary("empty"))
                {
                    Assert.Same(context, same.Value);
                }
                Assert.False(context.IsDisposed);

                // After this person is created and saved, the same call is expected to return a
                // distinct child context.
                Person person = new PersonFactory(context).CreateObject();
                person.LastName = "Child";
                context.SaveChanges();
                ObjectContext child;
                using (var wrapper = context.CreateChildContextIfNecessary("full"))
                {
                    child = wrapper.Value;
                    Assert.NotSame(context, child);
                    // The child finds the person saved through the parent, so it reads what the
                    // parent stored.
                    Assert.Equal("Child", new PersonFactory(child).FindObject(person.PersonUid).LastName);
                }
                // Disposing the wrapper closes only the child it created. The parent stays open
                // until its own using block ends.
                Assert.True(child.IsDisposed);
                Assert.False(context.IsDisposed);
            }
        }

        [Fact]
        public void JobRunsThroughTheHostWithHistoryAndParametersInItsOwnRoot()
        {
            using (var root = TestRoot.Create())
            {
                IJobInstance host = root.GetInstance<IJobFactory>().CreateJob(typeof(RecordingJob));
                JobHistory history;
                using (ObjectContext context = root.DBContext.GetObjectContext("job", true))
                {
                    history = new JobHistoryFactory(context).CreateObject();
                }
                // Cleared so that an instance left over from another test cannot satisfy the
                // asserts below.
                RecordingJob.Last = null;

                host.StartJob(history, root.DBContext, "p=1");

                RecordingJob job = RecordingJob.Last;
                Assert.Same(history, job.History);
                Assert.Equal("p=1", job.Params);
                // The job received a composition root other than the test's, and that root is
                // already disposed when StartJob returns, so it lasts only for the job's run.
                Assert.NotSame(root, job.Root);
                Assert.Throws<ObjectDisposedException>(() => job.Root.GetInstance<IJobFactory>());
            }
        }

        [Fact]
        public void HostRefusesTheServiceTaskStart()
        {
            using (var root = TestRoot.Create())
            {
                var host = (IServiceTask)root.GetInstance<IJobFactory>().CreateJob(typeof(RecordingJob));
                // The object from CreateJob is also an IServiceTask, but its Start entry point is
                // expected to throw NotSupportedException; the job test runs it through StartJob
                // instead.
                Assert.Throws<NotSupportedException>(() => host.Start(new object[0], new IContext[0]));
            }
        }

        public class RecordingJob : IDependencyInjectionJob
        {
            /// <summary>
            /// Set by Start to the instance the host built, which the test cannot reach any other
            /// way. Because the field is static, each test that reads it must reset it first.
            /// </summary>
            public static RecordingJob Last;

            public RecordingJob(ICompositionRoot root)
            {
                Root = root;
            }

            public ICompositionRoot Root { get; }
            public JobHistory History { get; private set; }
            public string Params { get; private set; }

            /// <summary>
            /// Copies the history and parameter text from the job host so the test can compare them
            /// with what it passed to StartJob.
            /// </summary>
            public void Start(IJobHost jobHost)
            {
                History = jobHost.JobHistory;
                Params = jobHost.JobParams;
                Last = this;
            }
        }
    }
}
