using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A concurrent license seat held by one running application instance.
    /// </summary>
    public partial class ProductConcurrentLicenseUse : EntityObject
    {
        public ProductConcurrentLicenseUse(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ProductConcurrentLicenseUseUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserUid { get => Get<Guid>(); set => Set(value); }
        public string MachineName { get => Get<string>(); set => Set(value); }
        public string ProductCode { get => Get<string>(); set => Set(value); }
        public Guid ApplicationInstanceUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// When the seat was last refreshed; seats not refreshed for a while no longer count as in use.
        /// </summary>
        public DateTime? LastUsedDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ProductConcurrentLicenseUseFactory : ObjectFactory<ProductConcurrentLicenseUse>
    {
        public ProductConcurrentLicenseUseFactory(ObjectContext context) : base(context) { }
    }
}
