using cyviRix.Framework.Interfaces;
using cyviRix.Prm.BusinessObject;

namespace ApplicationServer.Interfaces.Jobs
{
    /// <summary>
    /// A job ready to run: it runs once per call, on the given database, recording into the job
    /// history row with the job's parameter string.
    /// </summary>
    public interface IJobInstance
    {
        void StartJob(JobHistory jobHistory, IDBContext dbContext, string sParams);
    }
}
