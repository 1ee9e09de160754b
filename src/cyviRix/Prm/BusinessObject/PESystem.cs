using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A system of a physical-exam template; a parent system has no ParentSystemUid. The override
    /// columns hold the clinic centers' and the providers' overrides of the system (see
    /// ViewFindPEDescription).
    /// </summary>
    public partial class PESystem : EntityObject
    {
        public PESystem(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PESystemUid { get => Get<Guid>(); set => Set(value); }
        public Guid PETemplateUid { get => Get<Guid>(); set => Set(value); }
        public Guid ParentSystemUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public string ClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string ProviderOverride { get => Get<string>(); set => Set(value); }
    }

    public class PESystemFactory : ObjectFactory<PESystem>
    {
        public PESystemFactory(ObjectContext context) : base(context) { }
    }
}
