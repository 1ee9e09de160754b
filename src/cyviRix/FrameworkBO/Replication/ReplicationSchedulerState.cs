namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The state of the replication scheduler: running, or ending (a fatal failure or shutdown).
    /// </summary>
    public enum ReplicationSchedulerState
    {
        run = 0,
        terminate = 1
    }
}
