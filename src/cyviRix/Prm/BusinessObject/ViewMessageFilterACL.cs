using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A user who may see a message of the message center (one row per message and user).
    /// </summary>
    public partial class ViewMessageFilterACL : EntityObject
    {
        public ViewMessageFilterACL(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ViewMessageFilterACLUid { get => Get<Guid>(); set => Set(value); }
        public Guid MessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewMessageFilterACLFactory : ObjectFactory<ViewMessageFilterACL>
    {
        public ViewMessageFilterACLFactory(ObjectContext context) : base(context) { }
    }
}
