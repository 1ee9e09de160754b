/*
 * Maps a stored provider signature row to an entity holding the signature bytes, a flag for
 * whether they are an image, a permanence flag, a modification time and the owning provider,
 * reached through ProviderUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider's stored signature, as an image or as ink.
    /// </summary>
    public partial class ProviderSignature : EntityObject
    {
        public ProviderSignature(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ProviderSignatureUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public byte[] Signature { get => Get<byte[]>(); set => Set(value); }
        /// <summary>
        /// Tells how to read Signature: true for image bytes, otherwise ink data.
        /// </summary>
        public bool IsImage { get => Get<bool>(); set => Set(value); }
        public bool IsPermanentSignature { get => Get<bool>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// Resolved through ProviderUid, which refers to the provider's PersonUid key.
        /// </summary>
        public Provider Provider => GetRelated<Provider>("ProviderUid");
    }

    public class ProviderSignatureFactory : ObjectFactory<ProviderSignature>
    {
        public ProviderSignatureFactory(ObjectContext context) : base(context) { }
    }
}
