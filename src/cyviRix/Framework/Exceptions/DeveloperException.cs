using System;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// A programming error: the code was called in a way it does not support.
    /// </summary>
    public class DeveloperException : Exception
    {
        public DeveloperException(string message)
            : base(message)
        {
        }
    }
}
