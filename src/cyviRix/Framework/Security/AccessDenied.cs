using System;

namespace cyviRix.Framework.Security
{
    /// <summary>
    /// The user has no permission for what was asked.
    /// </summary>
    public class AccessDenied : Exception
    {
        public AccessDenied(string message)
            : base(message)
        {
        }
    }
}
