// Stand-in for SQL Server: stored procedure GetAppointmentQueueDetails, the front-desk appointment queue.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// One AppointmentQueueDetail row per appointment that passes the filters (@AppointmentUids,
    /// @CalendarUids, @AppointmentStatusUids, @RoomUids: uids separated by ';', empty for all;
    /// @StartDate..@EndDate: the days of the start time, either end open when null), sorted by
    /// @SortType ("Appointment Time", "Patient Name" or "Check In Time") in the @IsSortAscending
    /// direction, then by appointment time in the @IsSecondarySortAscending direction. At most
    /// @Limit + 1 rows come back (all when @Limit is not positive), so the caller can tell that
    /// more exist. A second table holds the VisitNoteSummary rows of those appointments' visits.
    /// </summary>
    [StoredProcedure("GetAppointmentQueueDetails", ResultTable = "AppointmentQueueDetail")]
    internal sealed class GetAppointmentQueueDetails : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            HashSet<Guid> appointmentUids = UidList(parameters, "AppointmentUids");
            HashSet<Guid> calendarUids = UidList(parameters, "CalendarUids");
            HashSet<Guid> statusUids = UidList(parameters, "AppointmentStatusUids");
            HashSet<Guid> roomUids = UidList(parameters, "RoomUids");
            DateTime? startDate = Date(parameters, "StartDate");
            DateTime? endDate = Date(parameters, "EndDate");
            bool ascending = Flag(parameters, "IsSortAscending");
            bool secondaryAscending = Flag(parameters, "IsSecondarySortAscending");
            int limit = parameters.TryGetValue("Limit", out object limitValue) && limitValue != null
                ? Convert.ToInt32(limitValue, CultureInfo.InvariantCulture)
                : 0;

            Dictionary<Guid, DataRow> persons = Index(db, "Person", "PersonUid");
            Dictionary<Guid, DataRow> calendars = Index(db, "ListCalendar", "CalendarUid");
            Dictionary<Guid, DataRow> rooms = Index(db, "ListRoom", "RoomUid");
            Dictionary<Guid, DataRow> accounts = Index(db, "Account", "AccountUid");
            Dictionary<Guid, DataRow> eligibilityStatuses = Index(db, "ListEligibilityStatus", "EligibilityStatusUid");
            Dictionary<Guid, DataRow> noteTypes = Index(db, "ListClinicalNoteType", "ClinicalNoteTypeUid");
            ILookup<Guid, DataRow> visits = Rows(db, "Visit").ToLookup(v => Uid(v, "AppointmentUid"));
            Dictionary<Guid, DataRow> latestRequests = Rows(db, "EligibilityRequest")
                .Where(r => Uid(r, "AppointmentUid") != Guid.Empty)
                .GroupBy(r => Uid(r, "AppointmentUid"))
                .ToDictionary(g => g.Key, g => g.OrderByDescending(r => Time(r, "RequestDate") ?? DateTime.MinValue).First());
            var occupiedRooms = new HashSet<Guid>(Rows(db, "Appointment")
                .Where(a => Time(a, "CheckinDateTime") != null && Time(a, "DischargeDateTime") == null)
                .Select(a => Uid(a, "RoomUid"))
                .Where(room => room != Guid.Empty));

            List<DataRow> appointments = Rows(db, "Appointment")
                .Where(a => appointmentUids.Count == 0 || appointmentUids.Contains(Uid(a, "AppointmentUid")))
                .Where(a => calendarUids.Count == 0 || calendarUids.Contains(Uid(a, "CalendarUid")))
                .Where(a => statusUids.Count == 0 || statusUids.Contains(Uid(a, "AppointmentStatusUid")))
                .Where(a => roomUids.Count == 0 || roomUids.Contains(Uid(a, "RoomUid")))
                .Where(a => startDate == null || Time(a, "StartDateTime") >= startDate.Value.Date)
                .Where(a => endDate == null || Time(a, "StartDateTime") < endDate.Value.Date.AddDays(1))
                .ToList();

            // A missing time sorts as DateTime.MaxValue, so rows without one come last when
            // ascending and first when descending, whereas SQL Server's ORDER BY puts NULLs first
            // when ascending.
            Func<DataRow, IComparable> primary;
            switch ((Text(parameters, "SortType") ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "PATIENT NAME":
                    primary = a => PatientName(persons, Uid(a, "PatientUid")).ToUpperInvariant();
                    break;
                case "CHECK IN TIME":
                    primary = a => Time(a, "CheckinDateTime") ?? DateTime.MaxValue;
                    break;
                default:
                    primary = a => Time(a, "StartDateTime") ?? DateTime.MaxValue;
                    break;
            }
            appointments.Sort((x, y) =>
            {
                int order = primary(x).CompareTo(primary(y)) * (ascending ? 1 : -1);
                if (order == 0)
                {
                    order = (Time(x, "StartDateTime") ?? DateTime.MaxValue).CompareTo(Time(y, "StartDateTime") ?? DateTime.MaxValue) * (secondaryAscending ? 1 : -1);
                }
                // Ties fall back to Guid.CompareTo, which weighs the uid's bytes in another order
                // than SQL Server compares uniqueidentifier values, so rows with equal times may
                // come out in another order than an ORDER BY on the uid column gives.
                return order != 0 ? order : Uid(x, "AppointmentUid").CompareTo(Uid(y, "AppointmentUid"));
            });
            if (limit > 0 && appointments.Count > limit + 1)
            {
                appointments = appointments.Take(limit + 1).ToList();
            }

            var result = new DataSet();
            DataTable details = result.Tables.Add("AppointmentQueueDetail");
            foreach (string column in new[] { "AppointmentUid", "AccountUid", "AppointmentStatusUid", "CalendarUid", "CollectionStatusUid", "PatientUid", "RoomUid", "ServiceSiteUid" })
            {
                details.Columns.Add(column, typeof(Guid));
            }
            foreach (string column in new[] { "PatientDob", "DerivedCheckedInDateTime", "DerivedDischargedDateTime" })
            {
                details.Columns.Add(column, typeof(DateTime));
            }
            details.Columns.Add("CollectionAlerted", typeof(bool));
            foreach (string column in new[] { "EligibilityStatus", "RoomOccupancyStatus", "RoomType", "ScheduleType" })
            {
                details.Columns.Add(column, typeof(int));
            }
            foreach (string column in new[] { "PlanMemberID", "EligibilitySubscriberID", "OtherPayerTypeCode" })
            {
                details.Columns.Add(column, typeof(string));
            }
            DataTable notes = result.Tables.Add("VisitNoteSummary");
            foreach (string column in new[] { "VisitUid", "AppointmentUid", "PatientUid", "ClinicalNoteTypeUid" })
            {
                notes.Columns.Add(column, typeof(Guid));
            }
            notes.Columns.Add("PatientName", typeof(string));
            notes.Columns.Add("ClinicalNoteType", typeof(string));
            notes.Columns.Add("IsCompleted", typeof(bool));
            notes.Columns.Add("VisitDate", typeof(DateTime));

            foreach (DataRow appointment in appointments)
            {
                Guid appointmentUid = Uid(appointment, "AppointmentUid");
                Guid patientUid = Uid(appointment, "PatientUid");
                Guid roomUid = Uid(appointment, "RoomUid");
                DataRow visit = visits[appointmentUid].FirstOrDefault(v => Uid(v, "AccountUid") != Guid.Empty);
                DataRow account = Find(accounts, Uid(visit, "AccountUid"));
                DataRow request = latestRequests.TryGetValue(appointmentUid, out DataRow found) ? found : null;
                string ansiCode = Convert.ToString(Cell(Find(eligibilityStatuses, Uid(request, "EligibilityStatusUid")), "ANSICode"), CultureInfo.InvariantCulture);

                DataRow detail = details.NewRow();
                detail["AppointmentUid"] = appointmentUid;
                detail["AccountUid"] = Uid(visit, "AccountUid");
                detail["AppointmentStatusUid"] = Uid(appointment, "AppointmentStatusUid");
                detail["CalendarUid"] = Uid(appointment, "CalendarUid");
                detail["CollectionStatusUid"] = Uid(account, "CollectionStatusUid");
                detail["PatientUid"] = patientUid;
                detail["RoomUid"] = roomUid;
                detail["ServiceSiteUid"] = Uid(appointment, "ServiceSiteUid");
                detail["PatientDob"] = Cell(Find(persons, patientUid), "Birthdate");
                detail["DerivedCheckedInDateTime"] = Cell(appointment, "CheckinDateTime");
                detail["DerivedDischargedDateTime"] = Cell(appointment, "DischargeDateTime");
                detail["CollectionAlerted"] = Cell(account, "CollectionAlerted");
                detail["EligibilityStatus"] = int.TryParse(ansiCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out int status) ? (object)status : DBNull.Value;
                detail["RoomOccupancyStatus"] = occupiedRooms.Contains(roomUid) ? 1 : 0;
                detail["RoomType"] = Cell(Find(rooms, roomUid), "RoomType");
                detail["ScheduleType"] = Cell(Find(calendars, Uid(appointment, "CalendarUid")), "ScheduleType");
                detail["PlanMemberID"] = Cell(request, "MemberID");
                detail["EligibilitySubscriberID"] = Cell(request, "SubscriberID");
                detail["OtherPayerTypeCode"] = Cell(request, "OtherPayerTypeCode");
                details.Rows.Add(detail);

                foreach (DataRow noteVisit in visits[appointmentUid])
                {
                    DataRow note = notes.NewRow();
                    note["VisitUid"] = Uid(noteVisit, "VisitUid");
                    note["AppointmentUid"] = appointmentUid;
                    note["PatientUid"] = Uid(noteVisit, "PatientUid");
                    note["PatientName"] = PatientName(persons, Uid(noteVisit, "PatientUid"));
                    note["ClinicalNoteTypeUid"] = Uid(noteVisit, "ClinicalNoteTypeUid");
                    note["ClinicalNoteType"] = Cell(Find(noteTypes, Uid(noteVisit, "ClinicalNoteTypeUid")), "Name");
                    note["IsCompleted"] = Cell(noteVisit, "IsCompleted");
                    note["VisitDate"] = Cell(noteVisit, "VisitDate");
                    notes.Rows.Add(note);
                }
            }
            return result;
        }

        /// <summary>"Last, First" of the person.</summary>
        private static string PatientName(Dictionary<Guid, DataRow> persons, Guid personUid)
        {
            DataRow person = Find(persons, personUid);
            string last = Convert.ToString(Cell(person, "LastName"), CultureInfo.InvariantCulture).Trim();
            string first = Convert.ToString(Cell(person, "FirstName"), CultureInfo.InvariantCulture).Trim();
            return string.Join(", ", new[] { last, first }.Where(part => part.Length > 0));
        }

        private static string Text(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        private static HashSet<Guid> UidList(IReadOnlyDictionary<string, object> parameters, string name)
        {
            var uids = new HashSet<Guid>();
            foreach (string part in (Text(parameters, name) ?? string.Empty).Split(';', ','))
            {
                if (Guid.TryParse(part.Trim(), out Guid uid))
                {
                    uids.Add(uid);
                }
            }
            return uids;
        }

        private static DateTime? Date(IReadOnlyDictionary<string, object> parameters, string name)
        {
            return parameters.TryGetValue(name, out object value) && value != null
                ? Convert.ToDateTime(value, CultureInfo.InvariantCulture)
                : (DateTime?)null;
        }

        private static bool Flag(IReadOnlyDictionary<string, object> parameters, string name)
        {
            if (!parameters.TryGetValue(name, out object value) || value == null)
            {
                return true;
            }
            return value is bool flag ? flag : Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
        }
    }
}
