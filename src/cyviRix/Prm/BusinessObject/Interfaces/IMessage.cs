using Neo.Core;

namespace cyviRix.Prm.BusinessObject.Interfaces
{
    /// <summary>
    /// A message as the permission checks see it: the users and user groups it is assigned to.
    /// </summary>
    public interface IMessage
    {
        IEntityObjectList<MessageUser> MessageUserMessage { get; }
    }
}
