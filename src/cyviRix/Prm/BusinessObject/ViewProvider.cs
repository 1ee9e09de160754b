using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider with whether its user is active, for license counts.
    /// </summary>
    [Entity(PrimaryKey = "PersonUid")]
    public partial class ViewProvider : EntityObject
    {
        public ViewProvider(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public short ProviderRoleID { get => Get<short>(); set => Set(value); }
        public short ProviderLicense { get => Get<short>(); set => Set(value); }
        public decimal? FTE { get => Get<decimal?>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public bool IsActiveUser { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// The key of the provider row (Provider is keyed by PersonUid too).
        /// </summary>
        public object[] PrimaryKeyValues => new object[] { PersonUid };
    }

    public class ViewProviderFactory : ObjectFactory<ViewProvider>
    {
        public ViewProviderFactory(ObjectContext context) : base(context) { }
    }
}
