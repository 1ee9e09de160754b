// Stand-in for SQL Server: stored procedure LoadAppointment, one appointment with its status, type and phone.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The Appointment row of @guid, then its ListAppointmentStatus, ListAppointmentType and Phone
    /// rows. @bCheckOut (check the appointment out for editing) changes nothing read here.
    /// </summary>
    [StoredProcedure("LoadAppointment", ResultTable = "Appointment")]
    internal sealed class LoadAppointment : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid appointmentUid = UidParameter(parameters, "guid");
            var result = new DataSet();
            List<DataRow> appointments = RowsWhere(db, "Appointment", "AppointmentUid", new[] { appointmentUid });
            Copy(result, db, "Appointment", appointments);
            CopyWhere(result, db, "ListAppointmentStatus", "AppointmentStatusUid", appointments.Select(a => Uid(a, "AppointmentStatusUid")));
            CopyWhere(result, db, "ListAppointmentType", "AppointmentTypeUid", appointments.Select(a => Uid(a, "AppointmentTypeUid")));
            CopyWhere(result, db, "Phone", "PhoneUid", appointments.Select(a => Uid(a, "PhoneUid")));
            return result;
        }
    }
}
