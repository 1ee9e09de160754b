/*
 * Wraps a row that joins a diagnosis tile configuration to an observation item by their two Guid
 * keys, with a factory bound to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An observation item shown on a diagnosis tile.
    /// </summary>
    public partial class RelObservationItemDxTileConfiguration : EntityObject
    {
        public RelObservationItemDxTileConfiguration(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelObservationItemDxTileConfigurationUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Only the raw keys are held; nothing in this class resolves them to the tile
        /// configuration or observation item objects.
        /// </summary>
        public Guid DxTileConfigurationUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationItemUid { get => Get<Guid>(); set => Set(value); }
    }

    public class RelObservationItemDxTileConfigurationFactory : ObjectFactory<RelObservationItemDxTileConfiguration>
    {
        public RelObservationItemDxTileConfigurationFactory(ObjectContext context) : base(context) { }
    }
}
