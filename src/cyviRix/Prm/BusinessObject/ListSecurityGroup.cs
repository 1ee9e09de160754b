/*
 * Entity wrapper over a DataRow for a security group, keyed by SecurityGroupUid, holding a name
 * and a permission mask that is stored in the row as an int.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SecurityGroupUid")]
    public partial class ListSecurityGroup : EntityObject
    {
        public ListSecurityGroup(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SecurityGroupUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The column holds an int. The getter builds a new SecurityMask from that int on each
        /// read. The setter stores a null mask as 0.
        /// </summary>
        [Column(typeof(int))]
        public SecurityMask Permission { get => new SecurityMask(Get<int>("Permission")); set => Set(value == null ? 0 : value.Mask, "Permission"); }
    }

    public class ListSecurityGroupFactory : ObjectFactory<ListSecurityGroup>
    {
        public ListSecurityGroupFactory(ObjectContext context) : base(context) { }
    }
}
