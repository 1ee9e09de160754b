/*
 * Maps a patient's e-prescribing eligibility row to an entity holding its key, the uid of the
 * formulary coverage organization and the returned coverage text, plus a factory bound to an
 * object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A patient's e-prescribing eligibility answer; CoverageXML holds the coverage returned.
    /// </summary>
    public partial class PatienteRxEligibility : EntityObject
    {
        public PatienteRxEligibility(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatienteRxEligibilityUid { get => Get<Guid>(); set => Set(value); }
        public Guid FormularyCoverageOrgUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Kept as plain text; nothing here parses or checks it.
        /// </summary>
        public string CoverageXML { get => Get<string>(); set => Set(value); }
    }

    public class PatienteRxEligibilityFactory : ObjectFactory<PatienteRxEligibility>
    {
        public PatienteRxEligibilityFactory(ObjectContext context) : base(context) { }
    }
}
