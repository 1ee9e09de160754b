using System;
using System.ServiceModel;
using System.Threading;
using cyviRix.Framework.Exceptions;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// How replication treats a failure: whether it ends replication, whether another attempt is
    /// made, and whether the channel it came through must be closed.
    /// </summary>
    public static class ReplicationExceptionUtil
    {
        /// <summary>Attempts made of each replication step.</summary>
        public const int MaxRetries = 5;

        private const int RetryWaitMilliseconds = 200;

        /// <summary>
        /// True for the failures that end replication: the master cannot be reached, refuses this
        /// machine, the configuration does not allow it, the thread or AppDomain is going away,
        /// memory is out.
        /// </summary>
        public static bool IsFatalException(Exception exception)
        {
            return PRMReplicationUtil.IsExceptionOfType(exception, typeof(EndpointNotFoundException))
                || PRMReplicationUtil.IsExceptionOfType(exception, typeof(NotAuthenticatedException))
                || PRMReplicationUtil.IsExceptionOfType(exception, typeof(ReplicationConfigurationException))
                || PRMReplicationUtil.IsExceptionOfType(exception, typeof(ThreadAbortException))
                || PRMReplicationUtil.IsExceptionOfType(exception, typeof(AppDomainUnloadedException))
                || PRMReplicationUtil.IsExceptionOfType(exception, typeof(OutOfMemoryException));
        }

        /// <summary>
        /// Whether attempt retryCount (from 0) of a step that failed is followed by another: not
        /// after a fatal failure nor after the last attempt. Before the next attempt it waits a
        /// little longer each time.
        /// </summary>
        public static bool HandleRetry(Exception exception, int retryCount)
        {
            if (IsFatalException(exception) || retryCount >= MaxRetries - 1)
            {
                return false;
            }
            Thread.Sleep(RetryWaitMilliseconds * (retryCount + 1));
            return true;
        }

        /// <summary>
        /// True when the failure came from the channel itself (communication failure, timeout,
        /// channel faulted or disposed): the channel is closed instead of being kept. A fault the
        /// service sent leaves the channel usable.
        /// </summary>
        public static bool IsDisposeAndCloseConection(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is FaultException)
                {
                    return false;
                }
                if (current is CommunicationException || current is TimeoutException || current is ObjectDisposedException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a long call that is tried again with less data after a communication failure:
        /// faulted tells whether this failure was one (the next attempt then asks for a smaller
        /// size). Returns true when the exception is to be thrown: a communication failure on the
        /// last attempt, or any other failure that <see cref="HandleRetry"/> does not try again.
        /// </summary>
        public static bool IsCommunicationFaultedException(Exception exception, int retryCount, ref bool faulted)
        {
            faulted = !IsFatalException(exception) && IsDisposeAndCloseConection(exception);
            if (faulted)
            {
                return retryCount >= MaxRetries - 1;
            }
            return !HandleRetry(exception, retryCount);
        }
    }
}
