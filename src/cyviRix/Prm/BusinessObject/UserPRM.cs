using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A login user; keyed by the person. The feature license columns hold 1 when the user holds
    /// a seat of that feature.
    /// </summary>
    [Entity(PrimaryKey = "PersonUid")]
    public partial class UserPRM : EntityObject
    {
        public UserPRM(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public int DralanoMobileLicense { get => Get<int>(); set => Set(value); }
        public int ICSSigLicense { get => Get<int>(); set => Set(value); }

        public Person Person => GetRelated<Person>("PersonUid");
    }

    public class UserPRMFactory : ObjectFactory<UserPRM>
    {
        public UserPRMFactory(ObjectContext context) : base(context) { }
    }
}
