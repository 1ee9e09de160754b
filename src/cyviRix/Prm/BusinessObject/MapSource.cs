/*
 * Entity wrapper over a DataRow for a map source, keyed by MapSourceUid and holding an Inactive
 * flag. MapItem rows point to it through their own MapSourceUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class MapSource : EntityObject
    {
        public MapSource(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MapSourceUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class MapSourceFactory : ObjectFactory<MapSource>
    {
        public MapSourceFactory(ObjectContext context) : base(context) { }
    }
}
