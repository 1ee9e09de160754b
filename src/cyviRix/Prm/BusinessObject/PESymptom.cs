/*
 * Wraps a physical-exam symptom row: its key, the system it belongs to through PESystemUid, an
 * inactive flag and two override texts. PESymptomFactory creates these objects for an
 * ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>A symptom of a physical-exam system, with its clinic centers' and providers' overrides.</summary>
    public partial class PESymptom : EntityObject
    {
        public PESymptom(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PESymptomUid { get => Get<Guid>(); set => Set(value); }
        public Guid PESystemUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Both override columns are plain strings, and no format is parsed or checked here.
        /// </summary>
        public string ClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string ProviderOverride { get => Get<string>(); set => Set(value); }
    }

    public class PESymptomFactory : ObjectFactory<PESymptom>
    {
        public PESymptomFactory(ObjectContext context) : base(context) { }
    }
}
