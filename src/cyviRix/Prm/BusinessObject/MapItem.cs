/*
 * Entity wrapper over a DataRow for one map entry. MapSourceUid ties it to a MapSource, two
 * FindTable item keys give its from and to items, and it carries a from name and a substitution
 * text. Unlike the List classes, it declares no Entity primary key attribute.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class MapItem : EntityObject
    {
        public MapItem(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MapItemUid { get => Get<Guid>(); set => Set(value); }
        public Guid MapSourceUid { get => Get<Guid>(); set => Set(value); }
        public Guid FindTableFromItemUid { get => Get<Guid>(); set => Set(value); }
        public Guid FindTableToItemUid { get => Get<Guid>(); set => Set(value); }
        public string MapItemFromName { get => Get<string>(); set => Set(value); }
        public string SubstitutionText { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class MapItemFactory : ObjectFactory<MapItem>
    {
        public MapItemFactory(ObjectContext context) : base(context) { }
    }
}
