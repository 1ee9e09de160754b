using System;
using System.Runtime.Serialization;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The replication configuration does not allow replication to go on (an unknown or changed cache machine, a version mismatch, no rules); it ends the replication tasks.
    /// </summary>
    [Serializable]
    public class ReplicationConfigurationException : Exception
    {
        public ReplicationConfigurationException()
        {
        }

        public ReplicationConfigurationException(string message)
            : base(message)
        {
        }

        public ReplicationConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ReplicationConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
