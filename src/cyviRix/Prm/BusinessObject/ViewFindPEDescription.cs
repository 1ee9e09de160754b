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
    }

    public class ViewFindPEDescriptionFactory : ObjectFactory<ViewFindPEDescription>
    {
        public ViewFindPEDescriptionFactory(ObjectContext context) : base(context) { }
    }
}
