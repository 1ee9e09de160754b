using System;
using System.Runtime.Serialization;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The master overrode the replication process state while a phase was starting; the phase is left for the next pass.
    /// </summary>
    [Serializable]
    public class ReplicationOverrideProcessStartException : Exception
    {
        public ReplicationOverrideProcessStartException()
        {
        }

        public ReplicationOverrideProcessStartException(string message)
            : base(message)
        {
        }

        public ReplicationOverrideProcessStartException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ReplicationOverrideProcessStartException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
