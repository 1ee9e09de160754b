using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A drug with a saved SIG, as offered by the drug search.
    /// </summary>
    public partial class ViewSearchDrugsAndSigs : EntityObject
    {
        public ViewSearchDrugsAndSigs(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ViewSearchDrugsAndSigsUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewSearchDrugsAndSigsFactory : ObjectFactory<ViewSearchDrugsAndSigs>
    {
        public ViewSearchDrugsAndSigsFactory(ObjectContext context) : base(context) { }
    }
}
