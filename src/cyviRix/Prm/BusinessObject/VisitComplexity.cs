/*
 * Maps the level-of-care record of a visit onto a typed entity and provides its factory.
 * Visit.VisitComplexityVisit returns the first such row for a visit.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The level of care (medical decision making) assigned to a visit.
    /// </summary>
    public partial class VisitComplexity : EntityObject
    {
        public VisitComplexity(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitComplexityUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public int LevelOfCare { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Shares the LevelOfCare column with LevelOfCare; only this form can carry a database
        /// null.
        /// </summary>
        public int? LevelOfCareNull { get => Get<int?>("LevelOfCare"); set => Set(value, "LevelOfCare"); }
    }

    public class VisitComplexityFactory : ObjectFactory<VisitComplexity>
    {
        public VisitComplexityFactory(ObjectContext context) : base(context) { }
    }
}
