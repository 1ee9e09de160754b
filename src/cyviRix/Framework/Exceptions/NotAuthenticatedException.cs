using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// The server called did not accept the caller (not logged in, or not known to it); logging in
    /// again may help.
    /// </summary>
    [Serializable]
    public class NotAuthenticatedException : Exception
    {
        public NotAuthenticatedException()
        {
        }

        public NotAuthenticatedException(string message)
            : base(message)
        {
        }

        public NotAuthenticatedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NotAuthenticatedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
