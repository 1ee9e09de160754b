// Stand-in for SQL Server: the purge script of ReplicationUtilities.LoadPatientsToPurge (patients a cache database may purge), run over the tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// Runs the T-SQL script that LoadPatientsToPurge builds, statement by statement, over the
    /// in-memory tables: the fixed statements as written, and the per-table DELETE statements that
    /// the code generates into it, read from the command text. A NULL in a comparison is unknown,
    /// as in SQL Server. Returns &lt;tables&gt;&lt;table uid=".."/&gt;...&lt;/tables&gt;, or null
    /// when no patient is left (FOR XML over no row).
    /// </summary>
    [StoredProcedure("SET NOCOUNT ON; DECLARE @ret TABLE ( idToDelete [UNIQUEIDENTIFIER] ) DECLARE @ReplicateEverything [BIT], @Inactive [BIT], @IsGlobalReplicationDone [BIT]", Prefix = true)]
    internal sealed class ReplicationPatientsToPurge : IStoredProcedure
    {
        private const short NormalAction = 0;
        private const short AddAction = 1;
        private const string GlobalReplicationComplete = "Replication.GlobalReplicationComplete";

        private static readonly Regex GeneratedDelete = new Regex(
            @"DELETE #PatientToPurge FROM \[[^\]]*\]\.\.\[(?<table>[^\]]+)\] AS t WITH\(NOLOCK\) (?<joins>(?:INNER JOIN \[[^\]]*\]\.\.\[[^\]]+\] AS \w+ WITH \(NOLOCK\) ON \w+\.\[[^\]]+\] = \w+\.\[[^\]]+\] )*)INNER JOIN #PatientToPurge AS (?<pt>\w+) ON (?<pa>\w+)\.\[(?<pc>[^\]]+)\] = \k<pt>\.\[PersonUid\] WHERE t\.\[LastModifiedDate\] > @EndDateTime");

        private static readonly Regex Join = new Regex(
            @"INNER JOIN \[[^\]]*\]\.\.\[(?<table>[^\]]+)\] AS (?<alias>\w+) WITH \(NOLOCK\) ON (?<left>\w+)\.\[(?<leftColumn>[^\]]+)\] = \k<alias>\.\[(?<column>[^\]]+)\]");

        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid cacheMachineUid = ProcedureRows.UidParameter(parameters, "CacheMachineUid");
            var ret = new List<Guid>();

            // IF EXISTS (SELECT TOP 1 * FROM [ViewListCacheMachine] WHERE ...) AND [dbo].[IsCacheClient]() <> 0
            bool selective = ProcedureRows.Rows(db, "ViewListCacheMachine").Any(r => ProcedureRows.Uid(r, "CacheMachineUid") == cacheMachineUid
                && Equals(ProcedureRows.Cell(r, "ReplicateEverything"), false) && Equals(ProcedureRows.Cell(r, "Inactive"), false));
            bool isGlobalReplicationDone = selective && IsCacheClient(db) && SettingIsOn(db, GlobalReplicationComplete);

            if (isGlobalReplicationDone)
            {
                try
                {
                    ret = Candidates(db, parameters, cacheMachineUid);
                }
                catch (Exception)
                {
                    // BEGIN CATCH END CATCH: the error is swallowed and @ret stays as it was.
                }
            }

            if (ret.Count == 0)
            {
                return null;
            }
            return new XElement("tables", ret.Select(uid => new XElement("table", new XAttribute("uid", uid)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The statements between BEGIN TRY and END TRY; the result is what INSERT @ret selects.</summary>
        private static List<Guid> Candidates(Database db, IReadOnlyDictionary<string, object> parameters, Guid cacheMachineUid)
        {
            DateTime processDateTime = DateTime.UtcNow;
            int psHours = PurgeObjectInterval(db, cacheMachineUid);
            string tableName = ReplicationChangeSet.Text(parameters, "TableName");

            // SELECT @initialCompleteDateTime = COALESCE([DateTimeValue], [LastModifiedDate]) ... (the last row read wins)
            DateTime? initialCompleteDateTime = null;
            foreach (DataRow row in ProcedureRows.Rows(db, "ReplicationSettings").Where(r => ProcedureRows.Uid(r, "GuidValue") == cacheMachineUid
                && Equals(ProcedureRows.Cell(r, "Name"), GlobalReplicationComplete)))
            {
                initialCompleteDateTime = ProcedureRows.Time(row, "DateTimeValue") ?? ProcedureRows.Time(row, "LastModifiedDate");
            }

            // UPDATE [ReplicationFilter] SET [PurgeDate] = ..., [LastPurgeSyncReceivedAnchor] = [LastSyncReceivedAnchor] WHERE ... [PurgeDate] IS NULL
            List<DataRow> filters = ProcedureRows.Rows(db, "ReplicationFilter").Where(r => ProcedureRows.Uid(r, "CacheMachineUid") == cacheMachineUid
                && string.Equals(ProcedureRows.Cell(r, "TableName") as string, tableName, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (DataRow filter in filters.Where(r => ProcedureRows.Time(r, "PurgeDate") == null))
            {
                filter["PurgeDate"] = SqlValue.ChangeType(initialCompleteDateTime ?? ProcedureRows.Time(filter, "LastSyncDate") ?? ProcedureRows.Time(filter, "LastModifiedDate"), typeof(DateTime));
                filter["LastPurgeSyncReceivedAnchor"] = filter["LastSyncReceivedAnchor"];
            }
            if (filters.Count > 0)
            {
                filters[0].Table.AcceptChanges();
            }

            DateTime? lastPurgeDate = null;
            foreach (DataRow filter in filters)
            {
                lastPurgeDate = ProcedureRows.Time(filter, "PurgeDate");
            }
            DateTime? endDateTime = lastPurgeDate?.AddHours(-psHours);

            HashSet<string> filterToSearch = new HashSet<string>(XElement.Parse(ReplicationChangeSet.Text(parameters, "TableToSearch")).Elements("table")
                .Select(t => (string)t.Attribute("name")), StringComparer.OrdinalIgnoreCase);

            List<Candidate> patients = XElement.Parse(ReplicationChangeSet.Text(parameters, "PatientToSearch")).Elements("table")
                .Select(t => new Candidate
                {
                    CacheMachineUid = Guid.Parse((string)t.Attribute("CacheMachineUid")),
                    PersonUid = Guid.Parse((string)t.Attribute("PatientUid")),
                    Action = t.Attribute("Action") == null ? (short?)null : short.Parse((string)t.Attribute("Action"), CultureInfo.InvariantCulture),
                    PurgeDate = ParseDate((string)t.Attribute("PurgeDate")) ?? lastPurgeDate
                })
                .ToList();

            // DELETE #PatientToPurge WHERE [Action] IN (@addAction, @normalAction) AND DATEADD(hour, @psHours, COALESCE([PurgeDate], @initialCompleteDateTime)) > @ProcessDateTime
            patients.RemoveAll(p => (p.Action == AddAction || p.Action == NormalAction)
                && (p.PurgeDate ?? initialCompleteDateTime)?.AddHours(psHours) > processDateTime);

            // DELETE #PatientToPurge FROM [Person] / [Patient] ... WHERE t.[LastModifiedDate] > @EndDateTime
            foreach (string table in new[] { "Person", "Patient" })
            {
                HashSet<Guid> changed = new HashSet<Guid>(ProcedureRows.Rows(db, table)
                    .Where(r => ProcedureRows.Time(r, "LastModifiedDate") > endDateTime)
                    .Select(r => ProcedureRows.Uid(r, "PersonUid")));
                patients.RemoveAll(p => changed.Contains(p.PersonUid));
            }

            // The per-table DELETE statements generated into the script.
            string script = Regex.Replace(ReplicationChangeSet.Text(parameters, "CommandText") ?? string.Empty, @"\s+", " ");
            foreach (Match statement in GeneratedDelete.Matches(script))
            {
                var joins = Join.Matches(statement.Groups["joins"].Value).Cast<Match>().ToList();
                HashSet<Guid> changed = new HashSet<Guid>();
                foreach (DataRow row in ProcedureRows.Rows(db, statement.Groups["table"].Value).Where(r => ProcedureRows.Time(r, "LastModifiedDate") > endDateTime))
                {
                    Reach(db, new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase) { { "t", row } }, joins, 0,
                        statement.Groups["pa"].Value, statement.Groups["pc"].Value, changed);
                }
                patients.RemoveAll(p => changed.Contains(p.PersonUid));
            }

            // ----- Check filter and queue -----
            // The first DELETE LEFT JOINs [ReplicationQueue] AS t4 and then asks in the WHERE clause
            // both t.[TableName] = t4.[TableName] and t4.[ReplicationQueueUid] IS NULL. A row that has
            // no queue row has NULL in every t4 column, so the comparison is unknown and the row is
            // not selected; a row that has one fails the IS NULL. It deletes nothing.

            // The second DELETE drops a candidate whose purge date is still ahead when a filter row of
            // its machine for a searched table has no queued row of that table.
            List<DataRow> queue = ProcedureRows.Rows(db, "ReplicationQueue").ToList();
            List<DataRow> unqueuedFilters = ProcedureRows.Rows(db, "ReplicationFilter")
                .Where(f => filterToSearch.Contains(ProcedureRows.Cell(f, "TableName") as string ?? string.Empty)
                    && !queue.Any(q => ProcedureRows.Uid(q, "CacheMachineUid") == ProcedureRows.Uid(f, "CacheMachineUid")
                        && string.Equals(ProcedureRows.Cell(q, "TableName") as string, ProcedureRows.Cell(f, "TableName") as string, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            patients.RemoveAll(p => unqueuedFilters.Any(f => ProcedureRows.Uid(f, "CacheMachineUid") == p.CacheMachineUid
                && (p.PurgeDate ?? ProcedureRows.Time(f, "PurgeDate") ?? lastPurgeDate) > processDateTime));

            // The third DELETE joins [ReplicationQueue] to the candidates by CacheMachineUid alone: a
            // queued row of a searched table removes every candidate of that cache machine.
            HashSet<Guid> queued = new HashSet<Guid>(queue
                .Where(r => filterToSearch.Contains(ProcedureRows.Cell(r, "TableName") as string ?? string.Empty))
                .Select(r => ProcedureRows.Uid(r, "CacheMachineUid")));
            patients.RemoveAll(p => queued.Contains(p.CacheMachineUid));

            // INSERT @ret SELECT DISTINCT ... INNER JOIN [ViewFindPatient] (the patients' view over [Patient])
            HashSet<Guid> findPatient = new HashSet<Guid>(ProcedureRows.Rows(db, "Patient").Select(r => ProcedureRows.Uid(r, "PersonUid")));
            return patients.Select(p => p.PersonUid).Where(findPatient.Contains).Distinct().ToList();
        }

        /// <summary>Follows the joins from the rows reached so far; the candidate's person is the last alias's column.</summary>
        private static void Reach(Database db, Dictionary<string, DataRow> aliases, List<Match> joins, int index, string personAlias, string personColumn, HashSet<Guid> reached)
        {
            if (index == joins.Count)
            {
                if (aliases.TryGetValue(personAlias, out DataRow last))
                {
                    reached.Add(ProcedureRows.Uid(last, personColumn));
                }
                return;
            }
            Match join = joins[index];
            if (!aliases.TryGetValue(join.Groups["left"].Value, out DataRow left))
            {
                return;
            }
            object value = ProcedureRows.Cell(left, join.Groups["leftColumn"].Value);
            if (value is DBNull)
            {
                return;
            }
            string column = join.Groups["column"].Value;
            foreach (DataRow row in ProcedureRows.Rows(db, join.Groups["table"].Value)
                .Where(r => Equals(SqlValue.ChangeType(ProcedureRows.Cell(r, column), value.GetType()), value)))
            {
                var next = new Dictionary<string, DataRow>(aliases, StringComparer.OrdinalIgnoreCase) { [join.Groups["alias"].Value] = row };
                Reach(db, next, joins, index + 1, personAlias, personColumn, reached);
            }
        }

        /// <summary>[dbo].[IsCacheClient](): the database is registered as a cache server.</summary>
        private static bool IsCacheClient(Database db)
        {
            return SettingIsOn(db, "Replication.IsCacheServer");
        }

        /// <summary>A ReplicationSettings row of that name with BoolValue = 1 (as [Replication_IsGlobalReplicationDone] 0, 0 reads it).</summary>
        private static bool SettingIsOn(Database db, string name)
        {
            return ProcedureRows.Rows(db, "ReplicationSettings").Any(r => Equals(ProcedureRows.Cell(r, "Name"), name) && Equals(ProcedureRows.Cell(r, "BoolValue"), true));
        }

        /// <summary>[dbo].[Replication_GetPurgeObjectInterval](@CacheMachineUid): the machine's PurgeObjectInterval in hours, 0 when not set.</summary>
        private static int PurgeObjectInterval(Database db, Guid cacheMachineUid)
        {
            object hours = ProcedureRows.Rows(db, "ListCacheMachine").Where(r => ProcedureRows.Uid(r, "CacheMachineUid") == cacheMachineUid)
                .Select(r => ProcedureRows.Cell(r, "PurgeObjectInterval")).FirstOrDefault();
            return hours == null || hours is DBNull ? 0 : Convert.ToInt32(hours, CultureInfo.InvariantCulture);
        }

        private static DateTime? ParseDate(string text)
        {
            return string.IsNullOrEmpty(text) ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private sealed class Candidate
        {
            public Guid CacheMachineUid { get; set; }

            public Guid PersonUid { get; set; }

            public short? Action { get; set; }

            public DateTime? PurgeDate { get; set; }
        }
    }
}
