/*
 * Entity wrapper over a DataRow keyed by UserDefinedDataUid, with a FindTableUid key column beside
 * it. The factory below works within one ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "UserDefinedDataUid")]
    public partial class ListUserDefinedData : EntityObject
    {
        public ListUserDefinedData(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid UserDefinedDataUid { get => Get<Guid>(); set => Set(value); }
        public Guid FindTableUid { get => Get<Guid>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class ListUserDefinedDataFactory : ObjectFactory<ListUserDefinedData>
    {
        public ListUserDefinedDataFactory(ObjectContext context) : base(context) { }
    }
}
