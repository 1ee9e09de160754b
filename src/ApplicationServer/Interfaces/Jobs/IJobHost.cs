using cyviRix.Prm.BusinessObject;

namespace ApplicationServer.Interfaces.Jobs
{
    /// <summary>
    /// What a running job sees of its host: the run's history row and parameters, the cancel
    /// request, and where it reports its progress.
    /// </summary>
    public interface IJobHost
    {
        bool Cancel { get; set; }

        JobHistory JobHistory { get; }

        string JobParams { get; }

        int StatusPercentComplete { get; set; }

        string StatusMessage { get; set; }
    }
}
