namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// What a cache machine's replication status reports.
    /// </summary>
    public enum ReplicationStatusType
    {
        Stopped = 0,
        UploadStarted = 1,
        UploadCompleted = 2,
        DownloadStarted = 3,
        DownloadCompleted = 4
    }
}
