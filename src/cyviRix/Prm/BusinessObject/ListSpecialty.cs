/*
 * Entity wrapper over a DataRow for a specialty, keyed by SpecialtyUid and holding its name. The
 * factory below works within one ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SpecialtyUid")]
    public partial class ListSpecialty : EntityObject
    {
        public ListSpecialty(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SpecialtyUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class ListSpecialtyFactory : ObjectFactory<ListSpecialty>
    {
        public ListSpecialtyFactory(ObjectContext context) : base(context) { }
    }
}
