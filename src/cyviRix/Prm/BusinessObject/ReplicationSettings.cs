using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A named replication setting holding a guid, integer or bool value.
    /// </summary>
    public partial class ReplicationSettings : EntityObject
    {
        public ReplicationSettings(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ReplicationSettingsUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public Guid GuidValue { get => Get<Guid>(); set => Set(value); }
        public int IntegerValue { get => Get<int>(); set => Set(value); }
        public bool BoolValue { get => Get<bool>(); set => Set(value); }
        public DateTime? DateTimeValue { get => Get<DateTime?>(); set => Set(value); }
        /// <summary>An XML document held by the setting (replication rules, download settings, file lists).</summary>
        public string XmlValue { get => Get<string>(); set => Set(value); }
    }

    public class ReplicationSettingsFactory : ObjectFactory<ReplicationSettings>
    {
        public ReplicationSettingsFactory(ObjectContext context) : base(context) { }
    }
}
