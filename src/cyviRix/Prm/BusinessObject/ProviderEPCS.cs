/*
 * Maps a provider's enrolment for prescribing controlled substances to an entity with its key, the
 * provider's uid and an Inactive flag, plus a factory bound to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider's enrolment for electronic prescribing of controlled substances.
    /// </summary>
    public partial class ProviderEPCS : EntityObject
    {
        public ProviderEPCS(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ProviderEPCSUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The column Provider.ProviderEPCSProvider lists by.
        /// </summary>
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ProviderEPCSFactory : ObjectFactory<ProviderEPCS>
    {
        public ProviderEPCSFactory(ObjectContext context) : base(context) { }
    }
}
