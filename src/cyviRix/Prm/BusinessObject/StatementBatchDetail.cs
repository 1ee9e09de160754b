/*
 * Wraps one row of a statement batch that holds the statement as XML text, with a factory bound to
 * an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// One patient statement of a statement batch; StatementXml holds the statement.
    /// </summary>
    public partial class StatementBatchDetail : EntityObject
    {
        public StatementBatchDetail(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid StatementBatchDetailUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Kept as a raw string; nothing here parses or checks the XML.
        /// </summary>
        public string StatementXml { get => Get<string>(); set => Set(value); }
    }

    public class StatementBatchDetailFactory : ObjectFactory<StatementBatchDetail>
    {
        public StatementBatchDetailFactory(ObjectContext context) : base(context) { }
    }
}
