/*
 * Describes one result value of an observation order: its item, name, units, range bounds,
 * abnormal flag, notes and vitals flag. ObservationValueFactory creates these objects for an
 * ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The columns of ObservationValue. The value column is named like the class, so it is
    /// declared here and inherited.
    /// </summary>
    public abstract partial class ObservationValueBase : EntityObject
    {
        /// <summary>
        /// Protected because the class is abstract, so rows are built only through a derived class
        /// such as ObservationValue.
        /// </summary>
        protected ObservationValueBase(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ObservationValueUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationOrderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationItemUid { get => Get<Guid>(); set => Set(value); }
        public Guid EnteredByUid { get => Get<Guid>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// C# forbids a member named like its enclosing type, which is why this property lives
        /// here. The value is text whatever its kind, as are StringMin and StringMax, so any
        /// numeric comparison needs parsing by the caller.
        /// </summary>
        public string ObservationValue { get => Get<string>(); set => Set(value); }
        public string MeasurementUnits { get => Get<string>(); set => Set(value); }
        public string AbnormalFlagCode { get => Get<string>(); set => Set(value); }
        public string StringMin { get => Get<string>(); set => Set(value); }
        public string StringMax { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public bool IsVitals { get => Get<bool>(); set => Set(value); }
    }

    public partial class ObservationValue : ObservationValueBase
    {
        public ObservationValue(DataRow row, ObjectContext context) : base(row, context) { }
    }

    public class ObservationValueFactory : ObjectFactory<ObservationValue>
    {
        public ObservationValueFactory(ObjectContext context) : base(context) { }
    }
}
