/*
 * Wraps a row pairing a person with a UI configuration by their two Guid keys, with a factory
 * bound to an object context; no related objects are resolved.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A UI configuration a person uses.
    /// </summary>
    public partial class RelPersonUIConfiguration : EntityObject
    {
        public RelPersonUIConfiguration(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// The key of the link row itself, separate from the two keys it joins.
        /// </summary>
        public Guid RelPersonUIConfigurationUid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid UIConfigurationUid { get => Get<Guid>(); set => Set(value); }
    }

    public class RelPersonUIConfigurationFactory : ObjectFactory<RelPersonUIConfiguration>
    {
        public RelPersonUIConfigurationFactory(ObjectContext context) : base(context) { }
    }
}
