/*
 * Wraps one data row as a laboratory keyed by LaboratoryUid, pairing its Name with an ExternalID
 * string stored apart from the Guid key; the paired factory binds ObjectFactory to this type for
 * lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "LaboratoryUid")]
    public partial class ListLaboratory : EntityObject
    {
        public ListLaboratory(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid LaboratoryUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
    }

    public class ListLaboratoryFactory : ObjectFactory<ListLaboratory>
    {
        public ListLaboratoryFactory(ObjectContext context) : base(context) { }
    }
}
