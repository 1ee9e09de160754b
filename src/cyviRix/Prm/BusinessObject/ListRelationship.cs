/*
 * Wraps one data row as a named relationship keyed by RelationshipUid, reached through the
 * EntityObject Get and Set helpers; the paired factory binds ObjectFactory to this type for lookup
 * and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "RelationshipUid")]
    public partial class ListRelationship : EntityObject
    {
        public ListRelationship(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid RelationshipUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListRelationshipFactory : ObjectFactory<ListRelationship>
    {
        public ListRelationshipFactory(ObjectContext context) : base(context) { }
    }
}
