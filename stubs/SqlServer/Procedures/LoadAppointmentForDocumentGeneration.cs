// Stand-in for SQL Server: stored procedure LoadAppointmentForDocumentGeneration, the service site of an appointment with its address and phones.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The ListServiceSite row of the appointment @AppointmentGuid, then the site's Address, its
    /// Phone1..Phone4 rows and its ListServiceSiteType: what a document about the appointment prints.
    /// </summary>
    [StoredProcedure("LoadAppointmentForDocumentGeneration", ResultTable = "ListServiceSite")]
    internal sealed class LoadAppointmentForDocumentGeneration : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid appointmentUid = UidParameter(parameters, "AppointmentGuid");
            var result = new DataSet();
            List<DataRow> appointments = RowsWhere(db, "Appointment", "AppointmentUid", new[] { appointmentUid });
            List<DataRow> sites = RowsWhere(db, "ListServiceSite", "ServiceSiteUid", appointments.Select(a => Uid(a, "ServiceSiteUid")));
            Copy(result, db, "ListServiceSite", sites);
            CopyWhere(result, db, "Address", "AddressUid", sites.Select(s => Uid(s, "AddressUid")));
            CopyWhere(result, db, "Phone", "PhoneUid", sites.SelectMany(s => new[] { "Phone1Uid", "Phone2Uid", "Phone3Uid", "Phone4Uid" }.Select(c => Uid(s, c))));
            CopyWhere(result, db, "ListServiceSiteType", "ServiceSiteTypeUid", sites.Select(s => Uid(s, "ServiceSiteTypeUid")));
            return result;
        }
    }
}
