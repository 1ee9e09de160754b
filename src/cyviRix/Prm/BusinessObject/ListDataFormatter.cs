/*
 * Maps a data formatter row keyed by DataFormatterUid. The row holds a name, the root object type
 * it applies to, and the assembly-qualified type names of its content source and query filter.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "DataFormatterUid")]
    public partial class ListDataFormatter : EntityObject
    {
        public ListDataFormatter(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid DataFormatterUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string RootObjectType { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// These type names are stored as text; nothing here loads or checks them.
        /// </summary>
        public string ContentSourceAssemblyQualifiedName { get => Get<string>(); set => Set(value); }
        public string QueryFilterAssemblyQualifiedName { get => Get<string>(); set => Set(value); }
    }

    public class ListDataFormatterFactory : ObjectFactory<ListDataFormatter>
    {
        public ListDataFormatterFactory(ObjectContext context) : base(context) { }
    }
}
