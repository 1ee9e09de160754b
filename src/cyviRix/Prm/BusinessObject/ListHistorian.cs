using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Who gave the history of a visit, such as the patient or a parent.
    /// </summary>
    [Entity(PrimaryKey = "HistorianUid")]
    public partial class ListHistorian : EntityObject
    {
        public ListHistorian(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid HistorianUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListHistorianFactory : ObjectFactory<ListHistorian>
    {
        public ListHistorianFactory(ObjectContext context) : base(context) { }
    }
}
