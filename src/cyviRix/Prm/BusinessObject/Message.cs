using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Message : EntityObject, Interfaces.IMessage
    {
        public Message(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid ParentMessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid CreatedByUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>When the message was sent (the message center's "sent on").</summary>
        public DateTime CreatedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid MessageSubTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageUrgencyUid { get => Get<Guid>(); set => Set(value); }
        public string Header { get => Get<string>(); set => Set(value); }
        public string MessageXML { get => Get<string>(); set => Set(value); }
        public bool AutoComplete { get => Get<bool>(); set => Set(value); }
        public DateTime DateToBeCompleted { get => Get<DateTime>(); set => Set(value); }
        public bool StrikeOut { get => Get<bool>(); set => Set(value); }
        public DateTime DateCompleted { get => Get<DateTime>(); set => Set(value); }
        public Guid CompletedByUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>The user who read the message last; empty while it is unread.</summary>
        public Guid LastReadByUid { get => Get<Guid>(); set => Set(value); }

        public IEntityObjectList<MessageUser> MessageUserMessage => GetRelatedList<MessageUser>("MessageUid");

        /// <summary>
        /// Marks the message completed now by the given user.
        /// </summary>
        public void Complete(Guid completedByUid)
        {
            DateCompleted = DateTime.Now;
            CompletedByUid = completedByUid;
        }

        /// <summary>
        /// Assigns the message to a user, or to a user group when isUser is false. An assignee
        /// that is already on the message is not added again.
        /// </summary>
        public void AddAssignedToUserOrGroup(Guid userOrGroupUid, bool isUser)
        {
            foreach (MessageUser assigned in MessageUserMessage)
            {
                if ((isUser ? assigned.UserUid : assigned.UserGroupUid) == userOrGroupUid)
                {
                    return;
                }
            }

            MessageUser messageUser = new MessageUserFactory(Context).CreateObject();
            messageUser.MessageUid = MessageUid;
            if (isUser)
            {
                messageUser.UserUid = userOrGroupUid;
            }
            else
            {
                messageUser.UserGroupUid = userOrGroupUid;
            }
            messageUser.LastModifiedByUid = CreatedByUid;
            messageUser.LastModifiedDate = DateTime.Now;
        }
    }

    public class MessageFactory : ObjectFactory<Message>
    {
        public MessageFactory(ObjectContext context) : base(context) { }
    }
}
