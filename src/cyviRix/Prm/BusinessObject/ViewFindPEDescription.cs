using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A physical exam finding description with its template, system and default flags.
    /// </summary>
    [Entity(PrimaryKey = "PEDescriptionUid")]
    public partial class ViewFindPEDescription : EntityObject
    {
        public ViewFindPEDescription(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PEDescriptionUid { get => Get<Guid>(); set => Set(value); }
        public Guid PETemplateUid { get => Get<Guid>(); set => Set(value); }
        public Guid PEParentSystemUid { get => Get<Guid>(); set => Set(value); }
        public Guid PESystemUid { get => Get<Guid>(); set => Set(value); }
        public Guid AgeGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid GenderUid { get => Get<Guid>(); set => Set(value); }
        public bool AnyInactive { get => Get<bool>(); set => Set(value); }
        public bool DefaultFlag { get => Get<bool>(); set => Set(value); }
        /// <summary>The default flag the view works out for the finding over its levels (before clinic and provider overrides).</summary>
        public bool EffectiveDefaultFlag { get => Get<bool>(); set => Set(value); }
        /// <summary>The finding is hidden in its template.</summary>
        public bool Hide { get => Get<bool>(); set => Set(value); }

        // The overrides of each level for clinic centers and for providers, read by dbo.GetHideFlag and
        // dbo.GetPEDefaultFlag: <Overrides><Override Uid="clinic center or provider uid" Hide="1" DefaultFlag="0"/></Overrides>,
        // each attribute optional; null when the level has none.
        public string ParentSystemClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string ParentSystemProviderOverride { get => Get<string>(); set => Set(value); }
        public string SystemClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string SystemProviderOverride { get => Get<string>(); set => Set(value); }
        public string SymptomClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string SymptomProviderOverride { get => Get<string>(); set => Set(value); }
        public string DescriptionClinicCenterOverride { get => Get<string>(); set => Set(value); }
        public string DescriptionProviderOverride { get => Get<string>(); set => Set(value); }
    }

    public class ViewFindPEDescriptionFactory : ObjectFactory<ViewFindPEDescription>
    {
        public ViewFindPEDescriptionFactory(ObjectContext context) : base(context) { }
    }
}
