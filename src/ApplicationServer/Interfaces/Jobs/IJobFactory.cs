using System;

namespace ApplicationServer.Interfaces.Jobs
{
    /// <summary>
    /// Makes the runnable instance of a job type.
    /// </summary>
    public interface IJobFactory
    {
        IJobInstance CreateJob(Type jobType);
    }
}
