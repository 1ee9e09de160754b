/*
 * Exposes one message row as the list sees it, keyed by MessageUid, with its patient, type,
 * urgency and completion columns. Two related lists hang off MessageUid: the message's MessageUser
 * rows and its ViewMessageFilterACL rows. The factory builds these entities within a given
 * ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A message as the message center lists and filters it.
    /// </summary>
    [Entity(PrimaryKey = "MessageUid")]
    public partial class ViewMessageFilter : EntityObject
    {
        public ViewMessageFilter(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid CreatedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime CreatedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid MessageTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageSubTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageUrgencyUid { get => Get<Guid>(); set => Set(value); }
        public string MessageUrgency { get => Get<string>(); set => Set(value); }
        public bool StrikeOut { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Both dates are nullable, so a row whose column holds no date reads as null and not as a
        /// default date.
        /// </summary>
        public DateTime? DateToBeCompleted { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateCompleted { get => Get<DateTime?>(); set => Set(value); }
        /// <summary>
        /// This is a single uid, so only one reader is kept per row.
        /// </summary>
        public Guid LastReadByUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Each related list is fetched by GetRelatedList on MessageUid every time the property is
        /// read. The getters store nothing, so reading one twice calls GetRelatedList twice.
        /// </summary>
        public IEntityObjectList<MessageUser> MessageUserMessage => GetRelatedList<MessageUser>("MessageUid");

        /// <summary>
        /// The users who may see the message.
        /// </summary>
        public IEntityObjectList<ViewMessageFilterACL> ViewMessageFilterACL => GetRelatedList<ViewMessageFilterACL>("MessageUid");
    }

    public class ViewMessageFilterFactory : ObjectFactory<ViewMessageFilter>
    {
        public ViewMessageFilterFactory(ObjectContext context) : base(context) { }
    }
}
