/*
 * Maps a row that links a message to a user or user group onto typed properties. It also reports
 * the row's ADO.NET state, so callers can tell removed or unattached rows apart.
 * MessageUserFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A user or user group a message is assigned to.
    /// </summary>
    public partial class MessageUser : EntityObject
    {
        public MessageUser(DataRow row, ObjectContext context) : base(row, context) { }

        public static class PropertyNames
        {
            public const string MessageUid = "MessageUid";
        }

        public Guid MessageUserUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// Reads RowState from the DataRow itself rather than from a column, because ADO.NET
        /// refuses current-version field reads on a deleted row.
        /// </summary>
        public bool IsDeleted => Row.RowState == DataRowState.Deleted;

        public bool IsDetached => Row.RowState == DataRowState.Detached;
    }

    public class MessageUserFactory : ObjectFactory<MessageUser>
    {
        public MessageUserFactory(ObjectContext context) : base(context) { }
    }
}
