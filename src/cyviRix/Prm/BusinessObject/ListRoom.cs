/*
 * Wraps one data row as a room keyed by RoomUid whose RoomType is a plain int; the paired factory
 * binds ObjectFactory to this type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "RoomUid")]
    public partial class ListRoom : EntityObject
    {
        public ListRoom(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid RoomUid { get => Get<Guid>(); set => Set(value); }
        public int RoomType { get => Get<int>(); set => Set(value); }
    }

    public class ListRoomFactory : ObjectFactory<ListRoom>
    {
        public ListRoomFactory(ObjectContext context) : base(context) { }
    }
}
