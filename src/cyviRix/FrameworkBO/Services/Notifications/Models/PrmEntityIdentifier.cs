using System;

namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// A PRM record named by its uid and by what kind of uid it is.
    /// </summary>
    public class PrmEntityIdentifier
    {
        public PrmEntityIdentifier(Guid uid, PrmEntityIdentifierType type)
        {
            Uid = uid;
            Type = type;
        }

        public Guid Uid { get; }

        public PrmEntityIdentifierType Type { get; }
    }
}
