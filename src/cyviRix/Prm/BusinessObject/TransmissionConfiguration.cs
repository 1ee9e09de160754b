using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Settings of one kind of outbound transmission.
    /// </summary>
    public partial class TransmissionConfiguration : EntityObject
    {
        public TransmissionConfiguration(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid TransmissionConfigurationUid { get => Get<Guid>(); set => Set(value); }
        public bool TestMode { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// The address the transmissions of this configuration are posted to.
        /// </summary>
        public string Url { get => Get<string>(); set => Set(value); }
    }

    public class TransmissionConfigurationFactory : ObjectFactory<TransmissionConfiguration>
    {
        public TransmissionConfigurationFactory(ObjectContext context) : base(context) { }
    }
}
