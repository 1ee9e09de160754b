using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The practice's default settings of the vitals flow sheet: MaxRows is how many of the latest
    /// vitals a patient's flow sheet shows (0: all). Its custom items are ObservationCustomSetting rows,
    /// read through ViewObservationCustomSetting.
    /// </summary>
    public partial class ObservationDefaultSetting : EntityObject
    {
        public ObservationDefaultSetting(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ObservationDefaultSettingUid { get => Get<Guid>(); set => Set(value); }
        public int MaxRows { get => Get<int>(); set => Set(value); }
    }

    public class ObservationDefaultSettingFactory : ObjectFactory<ObservationDefaultSetting>
    {
        public ObservationDefaultSettingFactory(ObjectContext context) : base(context) { }
    }
}
