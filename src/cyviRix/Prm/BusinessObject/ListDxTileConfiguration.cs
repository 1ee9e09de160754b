/*
 * Wraps one data row as a Dx tile configuration keyed by DxTileConfigurationUid. Each column is
 * exposed as a typed property whose getter and setter go through the EntityObject Get and Set
 * helpers. The factory below gives typed lookup and creation of these rows within an
 * ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "DxTileConfigurationUid")]
    public partial class ListDxTileConfiguration : EntityObject
    {
        public ListDxTileConfiguration(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid DxTileConfigurationUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Range { get => Get<string>(); set => Set(value); }
        public bool AutoSyncDxs { get => Get<bool>(); set => Set(value); }
        public int DefaultState { get => Get<int>(); set => Set(value); }
        public int DefaultWidth { get => Get<int>(); set => Set(value); }
        public bool DisplayByDefault { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    /// <summary>
    /// Adds nothing to ObjectFactory; its only role is to bind the generic factory to this entity
    /// type.
    /// </summary>
    public class ListDxTileConfigurationFactory : ObjectFactory<ListDxTileConfiguration>
    {
        public ListDxTileConfigurationFactory(ObjectContext context) : base(context) { }
    }
}
