/*
 * Exposes one superbill procedure line, keyed by SuperbillProcedureUid, with its superbill, batch,
 * code, units, site name and allowed total. The factory builds these entities within a given
 * ObjectContext and adds no members of its own.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A superbill procedure line with its batch, site and allowed amount.
    /// </summary>
    [Entity(PrimaryKey = "SuperbillProcedureUid")]
    public partial class ViewSuperbillProcedure : EntityObject
    {
        public ViewSuperbillProcedure(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillProcedureUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// ArBatchUid is spelled with a lowercase r, unlike ViewARBatch.ARBatchUid, and nothing in
        /// this class relates the two.
        /// </summary>
        public Guid ArBatchUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// This is a plain int; no ordering or uniqueness is enforced here, so sorting the lines of
        /// a superbill is left to callers.
        /// </summary>
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public string Code { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// All modifiers are held in one string, and this class neither splits nor validates them.
        /// </summary>
        public string Modifiers { get => Get<string>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
        public string ServiceSiteName { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The allowed total is a decimal, kept apart from Units, and this class does no arithmetic
        /// with either.
        /// </summary>
        public decimal TotalAllowed { get => Get<decimal>(); set => Set(value); }
        public DateTime ProcedureServiceDateStart { get => Get<DateTime>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewSuperbillProcedureFactory : ObjectFactory<ViewSuperbillProcedure>
    {
        public ViewSuperbillProcedureFactory(ObjectContext context) : base(context) { }
    }
}
