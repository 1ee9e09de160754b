using System;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The user a service call runs for.
    /// </summary>
    public class CurrentUserDto
    {
        public Guid UserUid { get; set; }
        public string Login { get; set; }
    }
}
