/*
 * The factory turns a requested job type into a runnable job by closing DependencyInjectionJobHost
 * over that type and resolving the closed type from the composition root, so the host's own
 * constructor dependency is injected. When StartJob runs, the host builds a separate composition
 * root for the job from the database context and resolves the job of type T from it. It then
 * stores the job history and parameters on itself and passes itself to the job's Start, so the job
 * can read them and report progress or cancellation through the IJobHost members. Calling Start
 * through IServiceTask always throws.
 */
using ApplicationServer.Interfaces.Jobs;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using System;

namespace cyviRix.FrameworkBO.Util.DependencyResolver
{
    public class DependencyInjectionJobFactory : IJobFactory
    {
        private readonly ICompositionRoot _compositionRoot;

        public DependencyInjectionJobFactory(ICompositionRoot compositionRoot)
        {
            _compositionRoot = compositionRoot;
        }

        #region IJobFactory Members
        public IJobInstance CreateJob(Type jobType)
        {
            var type = typeof(DependencyInjectionJobHost<>);
            // MakeGenericType throws when jobType does not meet the host's constraints, which are
            // a reference type implementing IDependencyInjectionJob.
            var instanceType = type.MakeGenericType(jobType);
            var ret = (IJobInstance)_compositionRoot.GetInstance(instanceType);

            return ret;
        }
        #endregion
    }

    /// <summary>
    /// The class serves both as the handle the factory returns and as the IJobHost the running job
    /// talks to.
    /// </summary>
    public class DependencyInjectionJobHost<T> : IJobHost, IJobInstance, IServiceTask where T : class, IDependencyInjectionJob
    {
        private readonly ICompositionRootFactory _compositionRootFactory;
        public DependencyInjectionJobHost(ICompositionRootFactory compositionRootFactory)
        {
            _compositionRootFactory = compositionRootFactory;
        }

        #region IJobHost Members
        public bool Cancel { get; set; }
        public JobHistory JobHistory { get; private set; }
        public string JobParams { get; private set; }
        public int StatusPercentComplete { get; set; }
        public string StatusMessage { get; set; }
        #endregion

        #region IServiceTask Members
        public object Start(object[] parameters, IContext[] contexts)
        {
            throw new NotSupportedException("Dependency injection jobs are started through StartJob.");
        }
        #endregion


        #region IJobInstance Members
        public void StartJob(JobHistory jobHistory, IDBContext dbContext, string sParams)
        {
            // The per-job composition root is disposed as soon as runningJob.Start returns, so the
            // job is resolved from and lives within that root only for the run.
            using (var compositionRoot = _compositionRootFactory.CreateJobCompositionRoot(dbContext))
            {
                var runningJob = compositionRoot.GetInstance<T>();

                // These are assigned before runningJob.Start because the job receives this host
                // and reads them from it.
                JobHistory = jobHistory;
                JobParams = sParams;
                runningJob.Start(this);
            }
        }
        #endregion
    }
}
