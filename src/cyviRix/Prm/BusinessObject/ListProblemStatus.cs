/*
 * Wraps one data row as a problem status keyed by ProblemStatusUid, pairing a Name with an
 * ActiveStatus flag; the paired factory binds ObjectFactory to this type for lookup and creation
 * within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ProblemStatusUid")]
    public partial class ListProblemStatus : EntityObject
    {
        public ListProblemStatus(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ProblemStatusUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public bool ActiveStatus { get => Get<bool>(); set => Set(value); }
    }

    public class ListProblemStatusFactory : ObjectFactory<ListProblemStatus>
    {
        public ListProblemStatusFactory(ObjectContext context) : base(context) { }
    }
}
