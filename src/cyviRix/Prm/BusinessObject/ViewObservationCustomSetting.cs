/*
 * Exposes one custom vitals column row, keyed by ObservationItemUid, holding the label shown for
 * it. Its factory builds these within a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A custom vitals column: the observation item and its label.
    /// </summary>
    [Entity(PrimaryKey = "ObservationItemUid")]
    public partial class ViewObservationCustomSetting : EntityObject
    {
        public ViewObservationCustomSetting(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ObservationItemUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The label is free text, and nothing here checks it for null or empty.
        /// </summary>
        public string LabelText { get => Get<string>(); set => Set(value); }
    }

    public class ViewObservationCustomSettingFactory : ObjectFactory<ViewObservationCustomSetting>
    {
        public ViewObservationCustomSettingFactory(ObjectContext context) : base(context) { }
    }
}
