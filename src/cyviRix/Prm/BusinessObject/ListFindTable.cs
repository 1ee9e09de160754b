/*
 * Wraps one data row as a find table keyed by FindTableUid, carrying its Id, Name and three
 * business object names as plain strings; the paired factory binds ObjectFactory to this type for
 * lookup and creation within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "FindTableUid")]
    public partial class ListFindTable : EntityObject
    {
        public ListFindTable(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FindTableUid { get => Get<Guid>(); set => Set(value); }
        public string Id { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Typed as int rather than bool, so whatever integer the row stores comes back unchanged.
        /// </summary>
        public int UserDefined { get => Get<int>(); set => Set(value); }
        public string BusinessObject { get => Get<string>(); set => Set(value); }
        public string EditBusinessObject { get => Get<string>(); set => Set(value); }
        public string ExportBusinessObjectList { get => Get<string>(); set => Set(value); }
    }

    public class ListFindTableFactory : ObjectFactory<ListFindTable>
    {
        public ListFindTableFactory(ObjectContext context) : base(context) { }
    }
}
