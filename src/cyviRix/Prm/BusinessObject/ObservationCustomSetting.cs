using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A custom item of the vitals flow sheet: an observation item of the practice's default
    /// settings, shown after the default vitals under its label, in display order.
    /// </summary>
    public partial class ObservationCustomSetting : EntityObject
    {
        public ObservationCustomSetting(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ObservationCustomSettingUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationDefaultSettingUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationItemUid { get => Get<Guid>(); set => Set(value); }
        public string LabelText { get => Get<string>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
    }

    public class ObservationCustomSettingFactory : ObjectFactory<ObservationCustomSetting>
    {
        public ObservationCustomSettingFactory(ObjectContext context) : base(context) { }
    }
}
