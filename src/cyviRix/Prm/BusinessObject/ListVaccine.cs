using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A vaccine that can be given, with its type (e.g. "Influenza") and the procedure it is
    /// billed as.
    /// </summary>
    [Entity(PrimaryKey = "VaccineUid")]
    public partial class ListVaccine : EntityObject
    {
        public ListVaccine(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid VaccineUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public Guid TypeofVaccineUid { get => Get<Guid>(); set => Set(value); }
        public string TypeofVaccineName { get => Get<string>(); set => Set(value); }
        public Guid ProcedureUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListVaccineFactory : ObjectFactory<ListVaccine>
    {
        public ListVaccineFactory(ObjectContext context) : base(context) { }
    }
}
