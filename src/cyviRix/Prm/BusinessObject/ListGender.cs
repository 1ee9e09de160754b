/*
 * Wraps one data row as a gender entry keyed by GenderUid, holding two separate code columns,
 * ANSICode and SurescriptsANSICode, that are read and written independently; the paired factory
 * binds ObjectFactory to this type.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "GenderUid")]
    public partial class ListGender : EntityObject
    {
        public ListGender(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid GenderUid { get => Get<Guid>(); set => Set(value); }
        public string ANSICode { get => Get<string>(); set => Set(value); }
        public string SurescriptsANSICode { get => Get<string>(); set => Set(value); }
    }

    public class ListGenderFactory : ObjectFactory<ListGender>
    {
        public ListGenderFactory(ObjectContext context) : base(context) { }
    }
}
