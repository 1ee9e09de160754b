/*
 * Wraps one data row as a named observation keyed by ObservationUid, reached through the
 * EntityObject Get and Set helpers; the paired factory binds ObjectFactory to this type for lookup
 * and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ObservationUid")]
    public partial class ListObservation : EntityObject
    {
        public ListObservation(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ObservationUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    public class ListObservationFactory : ObjectFactory<ListObservation>
    {
        public ListObservationFactory(ObjectContext context) : base(context) { }
    }
}
