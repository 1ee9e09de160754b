namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The state of a replication service task: idle between passes (run), in a pass
    /// (processStart), or ending (terminate).
    /// </summary>
    public enum ReplicationServiceTaskState
    {
        run = 0,
        processStart = 1,
        terminate = 2
    }
}
