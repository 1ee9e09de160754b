/*
 * Wraps one data row as a pharmacy clearinghouse keyed by PharmacyClearinghouseUid. It holds an
 * AssemblyQualifiedName string alongside its Name, ExternalID and three flags. The paired factory
 * binds ObjectFactory to this type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PharmacyClearinghouseUid")]
    public partial class ListPharmacyClearinghouse : EntityObject
    {
        public ListPharmacyClearinghouse(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PharmacyClearinghouseUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Stored only as text; nothing in this class loads or resolves the named type.
        /// </summary>
        public string AssemblyQualifiedName { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public bool InactivateFaxOnly { get => Get<bool>(); set => Set(value); }
        public bool TestMode { get => Get<bool>(); set => Set(value); }
    }

    public class ListPharmacyClearinghouseFactory : ObjectFactory<ListPharmacyClearinghouse>
    {
        public ListPharmacyClearinghouseFactory(ObjectContext context) : base(context) { }
    }
}
