// Stand-in for SQL Server: the view dbo.ViewMessageFilter (Message left joined to ListMessageUrgency and ListMessageSubType).
using System;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per message: its patient (PersonUid), creator, creation date, sub type and that sub
    /// type's message type, urgency and the urgency's name, strike-out, due and completion dates and
    /// its last reader. A due or completion date that is null or DateTime.MinValue is null (not
    /// completed); a missing sub type, message type or reader is the empty uid.
    /// </summary>
    [View("ViewMessageFilter")]
    internal sealed class ViewMessageFilter : IView
    {
        public void Fill(Database db, DataTable view)
        {
            ILookup<Guid, DataRow> urgencies = Rows(db, "ListMessageUrgency").ToLookup(r => Uid(r, "MessageUrgencyUid"));
            ILookup<Guid, DataRow> subTypes = Rows(db, "ListMessageSubType").ToLookup(r => Uid(r, "MessageSubTypeUid"));
            foreach (DataRow message in Rows(db, "Message"))
            {
                DataRow urgency = urgencies[Uid(message, "MessageUrgencyUid")].FirstOrDefault();
                DataRow subType = subTypes[Uid(message, "MessageSubTypeUid")].FirstOrDefault();
                DataRow row = view.NewRow();
                row["MessageUid"] = Uid(message, "MessageUid");
                row["PatientUid"] = Uid(message, "PersonUid");
                row["CreatedByUid"] = Uid(message, "CreatedByUid");
                row["CreatedDate"] = SqlValue.ChangeType(Cell(message, "CreatedDate"), typeof(DateTime));
                row["MessageTypeUid"] = Uid(subType, "MessageTypeUid");
                row["MessageSubTypeUid"] = Uid(message, "MessageSubTypeUid");
                row["MessageUrgencyUid"] = Uid(message, "MessageUrgencyUid");
                row["MessageUrgency"] = SqlValue.ChangeType(Cell(urgency, "Name"), typeof(string));
                row["StrikeOut"] = IsSet(message, "StrikeOut");
                row["DateToBeCompleted"] = DateOrNull(message, "DateToBeCompleted");
                row["DateCompleted"] = DateOrNull(message, "DateCompleted");
                row["LastReadByUid"] = Uid(message, "LastReadByUid");
                view.Rows.Add(row);
            }
        }

        /// <summary>The date of the column; DBNull when it is null or DateTime.MinValue (the entity's unset date).</summary>
        private static object DateOrNull(DataRow row, string column)
        {
            DateTime? date = Time(row, column);
            return date == null || date.Value == DateTime.MinValue ? (object)DBNull.Value : date.Value;
        }
    }
}
