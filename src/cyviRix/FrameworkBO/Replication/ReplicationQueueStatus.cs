namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The status of a replication queue item.
    /// </summary>
    public enum ReplicationQueueStatus
    {
        Pending = 0,
        Done = 1,
        Failed = 2
    }
}
