namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The phase a cache machine's replication cycle is in; kept per cache machine as an integer
    /// (ReplicationSettings "Replication.ProcessStatus").
    /// </summary>
    public enum ReplicationProcessState
    {
        none = 0,
        upload = 1,
        download = 2,
        purge = 3
    }
}
