/*
 * Maps an eReportDetails row onto an entity whose only typed column is its uid, eReportDetailsUid,
 * and provides the factory for such rows.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The report made from a clearinghouse response.
    /// </summary>
    public partial class eReportDetails : EntityObject
    {
        public eReportDetails(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid eReportDetailsUid { get => Get<Guid>(); set => Set(value); }
    }

    public class eReportDetailsFactory : ObjectFactory<eReportDetails>
    {
        public eReportDetailsFactory(ObjectContext context) : base(context) { }
    }
}
