using System;
using System.Runtime.Serialization;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The channel to the master faulted or closed while replication was using it: replication is shutting down.
    /// </summary>
    [Serializable]
    public class ReplicationShutdownException : Exception
    {
        public ReplicationShutdownException()
        {
        }

        public ReplicationShutdownException(string message)
            : base(message)
        {
        }

        public ReplicationShutdownException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ReplicationShutdownException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
