// Stand-in for the Neo ORM: EntityObjectSerializer, which carries fetched entities to a client as DataSet XML.
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Neo.Core;

namespace Neo.Framework
{
    /// <summary>
    /// Serializes the rows of a list of entities (as DataSet XML under "Rows"); when asked, disposes
    /// their context once it has been serialized.
    /// </summary>
    [Serializable]
    public class EntityObjectSerializer : ISerializable
    {
        [NonSerialized]
        private readonly IEntityObjectList entityObjects;

        [NonSerialized]
        private ObjectContext contextToDispose;

        public EntityObjectSerializer(IEntityObjectList entityObjects)
        {
            this.entityObjects = entityObjects;
        }

        /// <summary>Hands the context over: it is disposed after serialization. Returns this serializer.</summary>
        public EntityObjectSerializer DisposeAfterSerialize(ObjectContext context)
        {
            contextToDispose = context;
            return this;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext streamingContext)
        {
            DataRow[] rows = entityObjects.Cast<IEntityObject>().Select(e => e.Row).ToArray();
            var set = new DataSet("Rows");
            if (rows.Length > 0)
            {
                DataTable table = rows[0].Table.Clone();
                foreach (DataRow row in rows)
                {
                    table.ImportRow(row);
                }
                set.Tables.Add(table);
            }
            info.AddValue("Rows", set.GetXml());
            contextToDispose?.Dispose();
        }
    }
}
