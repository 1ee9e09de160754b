/*
 * Holds one claim-format value as text, tied by keys to a provider and a value type. All four
 * properties read and write through Get and Set, and no related objects are resolved.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class ClaimFormatValue : EntityObject
    {
        public ClaimFormatValue(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ClaimFormatValueUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ClaimFormatValueTypeUid { get => Get<Guid>(); set => Set(value); }
        public string Value { get => Get<string>(); set => Set(value); }
    }

    public class ClaimFormatValueFactory : ObjectFactory<ClaimFormatValue>
    {
        public ClaimFormatValueFactory(ObjectContext context) : base(context) { }
    }
}
