using System;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Fixed values of replication.
    /// </summary>
    public static class ReplicationConstants
    {
        /// <summary>
        /// Recorded as the object and applied key of a queue item that was applied.
        /// </summary>
        public static readonly Guid GuidDone = new Guid("d0ae0000-0000-4000-8000-00000000d0ae");
    }
}
