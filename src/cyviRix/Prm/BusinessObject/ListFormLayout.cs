/*
 * Wraps one data row as a named form layout keyed by FormLayoutUid, whose Data column is held as
 * an unparsed string; the paired factory binds ObjectFactory to this type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "FormLayoutUid")]
    public partial class ListFormLayout : EntityObject
    {
        public ListFormLayout(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FormLayoutUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }
    }

    public class ListFormLayoutFactory : ObjectFactory<ListFormLayout>
    {
        public ListFormLayoutFactory(ObjectContext context) : base(context) { }
    }
}
