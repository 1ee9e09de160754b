/*
 * Entity wrapper over a DataRow that exposes only its key, MessageClaimErrorUid. The factory below
 * makes such objects within one ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An error a clearinghouse reported for a claim.
    /// </summary>
    public partial class MessageClaimError : EntityObject
    {
        public MessageClaimError(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MessageClaimErrorUid { get => Get<Guid>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class MessageClaimErrorFactory : ObjectFactory<MessageClaimError>
    {
        public MessageClaimErrorFactory(ObjectContext context) : base(context) { }
    }
}
