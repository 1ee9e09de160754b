using System;
using System.Data;
using System.Reflection;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Holds rows fetched elsewhere as a PrmDataSet and puts them into an object context as
    /// entities.
    /// </summary>
    public class PrmDataSetSerializer : IDisposable
    {
        public PrmDataSetSerializer(PrmDataSet dataSet)
        {
            DataSet = dataSet;
        }

        public PrmDataSet DataSet { get; private set; }

        /// <summary>
        /// Loads the rows of the first table into the context as entities of the type named by
        /// the table and returns them as an IEntityObjectList of that type. Rows already in the
        /// context are overwritten only when replaceExisting is true. Unless markAsChanged is
        /// true the loaded rows count as unchanged, so saving the context does not write them back.
        /// </summary>
        public IEntityObjectList LoadIntoObjectStore(ObjectContext context, bool markAsChanged, bool replaceExisting)
        {
            DataTable table = DataSet.Tables[0];
            Type entityType = typeof(PrmDataSetSerializer).Assembly.GetType(typeof(PrmDataSetSerializer).Namespace + "." + table.TableName, true);
            IEntityObjectList list = (IEntityObjectList)typeof(PrmDataSetSerializer)
                .GetMethod(nameof(CreateList), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(entityType)
                .Invoke(null, null);
            string keyColumn = ObjectContext.EntityMapFactory.GetMap(entityType, true).PrimaryKeyColumns[0].ToString();

            foreach (DataRow source in table.Rows)
            {
                Guid key = (Guid)source[keyColumn];
                IEntityObject entity = (IEntityObject)context.GetLocalObject(entityType, key);
                bool isNew = entity == null;
                if (isNew)
                {
                    entity = (IEntityObject)context.CreateObject(entityType, key);
                }
                if (isNew || replaceExisting)
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        if (column.ColumnName != keyColumn && entity.Row.Table.Columns.Contains(column.ColumnName))
                        {
                            entity.Row[column.ColumnName] = source[column];
                        }
                    }
                    if (!markAsChanged)
                    {
                        entity.Row.AcceptChanges();
                    }
                }
                list.Add(entity);
            }
            return list;
        }

        private static IEntityObjectList CreateList<T>() where T : EntityObject
        {
            return ObjectContext.EntityMapFactory.CreateEntityList<T>();
        }

        public void Dispose()
        {
            DataSet?.Dispose();
            DataSet = null;
        }
    }
}
