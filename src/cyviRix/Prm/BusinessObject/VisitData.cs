using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The XML data of a visit's custom note form; one row per visit.
    /// </summary>
    [Entity(PrimaryKey = "VisitUid")]
    public partial class VisitData : EntityObject
    {
        public VisitData(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }

        public Visit Visit => GetRelated<Visit>("VisitUid");
    }

    public class VisitDataFactory : ObjectFactory<VisitData>
    {
        public VisitDataFactory(ObjectContext context) : base(context) { }
    }
}
