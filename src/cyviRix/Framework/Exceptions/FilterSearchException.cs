using System;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// A search filter that cannot be run, for example because the user may not see what it asks
    /// for. The message is meant for the user.
    /// </summary>
    public class FilterSearchException : Exception
    {
        public FilterSearchException(string message)
            : base(message)
        {
        }
    }
}
