// Stand-in for SQL Server: procedure Replication_PurgeTable (DELETE of a patient's rows of one table from a cache database).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Deletes, with the change context @Context, the rows of @TableName that belong to the patient
    /// @ObjectUid. @Filter is the table's replication rule filter (&lt;Patient filterColumn=".."&gt;
    /// with a chain of &lt;table foreignTableName localColumn foreignColumn/&gt; joins ended by a
    /// &lt;table tableName localColumn/&gt; whose column holds the patient); without a filter the row
    /// whose primary key is @ObjectUid is deleted. Returns the rows deleted.
    /// </summary>
    [StoredProcedure("Replication_PurgeTable")]
    internal sealed class Replication_PurgeTable : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            DataTable table = ReplicationChangeSet.Table(db, ReplicationChangeSet.Text(parameters, "TableName"));
            Guid patient = ProcedureRows.UidParameter(parameters, "ObjectUid");
            string filter = ReplicationChangeSet.Text(parameters, "Filter");
            List<DataRow> rows;
            if (string.IsNullOrEmpty(filter))
            {
                DataRow row = ReplicationChangeSet.Find(table, patient.ToString());
                rows = row == null ? new List<DataRow>() : new List<DataRow> { row };
            }
            else
            {
                List<XElement> chain = XElement.Parse(filter).Elements("table").ToList();
                rows = ProcedureRows.Rows(db, table.TableName).Where(r => Belongs(db, r, chain, 0, patient)).ToList();
            }
            string previous = db.ChangeTracking.Context;
            db.ChangeTracking.Context = ReplicationChangeSet.Text(parameters, "Context");
            try
            {
                foreach (DataRow row in rows)
                {
                    row.Delete();
                }
                table.AcceptChanges();
            }
            finally
            {
                db.ChangeTracking.Context = previous;
            }
            return rows.Count;
        }

        /// <summary>
        /// Whether the row reaches the patient through the chain from link index on: a join link goes
        /// to the rows of its foreign table whose foreignColumn equals the row's localColumn; the
        /// link naming tableName compares its localColumn (on the row reached) with the patient.
        /// </summary>
        private static bool Belongs(Database db, DataRow row, List<XElement> chain, int index, Guid patient)
        {
            if (index >= chain.Count)
            {
                return false;
            }
            XElement link = chain[index];
            string localColumn = (string)link.Attribute("localColumn");
            string foreignTable = (string)link.Attribute("foreignTableName");
            if (foreignTable == null)
            {
                return link.Attribute("tableName") != null && ProcedureRows.Uid(row, localColumn) == patient;
            }
            object value = ProcedureRows.Cell(row, localColumn);
            string foreignColumn = (string)link.Attribute("foreignColumn");
            foreach (DataRow joined in ProcedureRows.Rows(db, foreignTable).Where(r => !(value is DBNull) && Equals(SqlValue.ChangeType(ProcedureRows.Cell(r, foreignColumn), value.GetType()), value)))
            {
                bool ends = link.Attribute("tableName") != null;
                if (ends ? ProcedureRows.Uid(joined, localColumn) == patient : Belongs(db, joined, chain, index + 1, patient))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
