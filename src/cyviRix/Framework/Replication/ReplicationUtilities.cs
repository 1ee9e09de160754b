/*
 * Holds replication helpers for a cache machine: recording its cache-server setting, working out
 * which patients it may purge, packing a directory into 7z volumes, choosing stored procedure
 * names from processor configuration, and tidying up WCF channels. LoadPatientsToPurge filters the
 * replication rule configuration, builds a SQL batch with String.Format, splices generated
 * per-table statements into a marker, and runs it with the caller's patient XML. Zip compresses a
 * directory, deletes its .fmt and .dat inputs, and hands the first volume to LoadDataFile for
 * Base64 encoding. The methods share no instance state; GetType() is used only to name object
 * contexts and log messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ApplicationServer.Interfaces;
using cyviRix.Framework;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.FrameworkBO.Replication;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Database;
using System.Data;

namespace cyviRix.Framework.Replication
{
    public partial class ReplicationUtilities : IReplicationUtilities, IDisposable
    {
        /// <summary>
        /// Ensures one "Replication.IsCacheServer" settings row with BoolValue true exists and, for
        /// a non-empty cacheMachineUid, that its GuidValue holds that machine. It looks for the
        /// exact row first, then any flagged row, and only then creates one, so repeated calls
        /// reuse a single row.
        /// </summary>
        protected void RecordServerMode(IDBContext dbContext, Guid cacheMachineUid)
        {
            // The context is named after the runtime type and disposed when the method returns, so
            // every lookup, creation and save below share one unit of work.
            using (ObjectContext context = dbContext.GetObjectContext(GetType().ToString(), true))
            {
                ReplicationSettings rs = null;
                // An empty Guid skips the exact lookup, and the flagged row it then finds or
                // creates is saved without a GuidValue.
                if (!cacheMachineUid.Equals(Guid.Empty))
                {
                    // FetchLimit 1 and FindFirst return at most one row whose name, flag and
                    // GuidValue (compared as a string) all match this machine.
                    rs = new ReplicationSettingsFactory(context).FindFirst
                        ((IFetchSpecification)new FetchSpecification(new ReplicationSettingsFactory(context).EntityMap)
                         {
                             FetchLimit = 1,
                             Qualifier = new DynamicQualifier()
                                .AppendCondition("Name", DynamicQualifier.ComparisonType.Equals, "Replication.IsCacheServer")
                                .AppendCondition("BoolValue", DynamicQualifier.ComparisonType.Equals, true)
                                .AppendCondition("GuidValue", DynamicQualifier.ComparisonType.Equals, cacheMachineUid.ToString()).Qualifer
                         });
                }
                if (rs == null)
                {
                    // Fallback: any flagged row, whatever its GuidValue, is reused and re-pointed
                    // to this machine below rather than a second row being added.
                    rs = new ReplicationSettingsFactory(context).FindFirst
                        ((IFetchSpecification)new FetchSpecification(new ReplicationSettingsFactory(context).EntityMap)
                         {
                             FetchLimit = 1,
                             Qualifier = new DynamicQualifier()
                                .AppendCondition("Name", DynamicQualifier.ComparisonType.Equals, "Replication.IsCacheServer")
                                .AppendCondition("BoolValue", DynamicQualifier.ComparisonType.Equals, true).Qualifer
                         });

                    if (rs == null)
                    {
                        // With no flagged row at all a new one is created; it is only persisted by
                        // the SaveChanges call at the end.
                        rs = new ReplicationSettingsFactory(context).CreateObject();
                        rs.Name = "Replication.IsCacheServer";
                        rs.BoolValue = true;
                    }
                }


                if (!cacheMachineUid.Equals(Guid.Empty) && rs != null)
                {
                    // The Guid is written only when the column is null or holds another machine,
                    // so a row that already matches leaves the context unchanged.
                    if (rs.IsDBNullValue("GuidValue") ||
                        (!rs.IsDBNullValue("GuidValue") &&
                            !cacheMachineUid.Equals(rs.GuidValue)))
                    {
                        rs.GuidValue = cacheMachineUid;
                    }
                }


                // Saving only on changes means a call that finds the exact row does no database
                // write.
                if (context.HasChanges)
                {
                    context.SaveChanges(true, 3636);
                }
            }
        }

        /// <summary>
        /// Returns XML of the form &lt;tables&gt;&lt;table uid="..."/&gt;&lt;/tables&gt; listing
        /// patients the cache machine may purge. patientXML carries tables/table elements with
        /// CacheMachineUid, PatientUid, Action, CurrentAction and PurgeDate attributes. If
        /// patientXML is empty, no table qualifies, or the query returns nothing, the method
        /// returns "&lt;tables/&gt;".
        /// </summary>
        protected string LoadPatientsToPurge(IDBContext dbContext, Guid cacheMachineUid, string patientXML)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(patientXML))
            {
                XmlDocument xdoc = null;
                IOrderedEnumerable<XmlElement> result1 = null;
                StringBuilder sb = null;
                StringBuilder sbDB = null;
                try
                {
                    xdoc = ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation();
                    // Only tables whose Patient child filters on PatientUid are candidates,
                    // because those rows can be traced back to a patient.
                    result1 = xdoc.SelectNodes("tables/table[Patient/@filterColumn=\"PatientUid\"]")
                    .OfType<XmlElement>()
                    .Where(s =>
                    {
                        // A table is dropped if it is ReplicationConflictMessage, has
                        // NeverReplicate parsing to true, or has TransferDirection Download or
                        // None. Every other table is kept.
                        string name = s.GetAttribute("name");

                        if (name.Equals("ReplicationConflictMessage"))
                        {
                            return false;
                        }

                        bool ignore = false;
                        if (bool.TryParse(s.GetAttribute("NeverReplicate"), out ignore) && ignore)
                        {
                            return false;
                        }

                        var transferDirection = s.GetAttribute("TransferDirection");
                        if (transferDirection == "Download" || transferDirection == "None")
                        {
                            return false;
                        }

                        return true;
                    })
                    .OrderBy(s =>
                    {
                        int sequence;
                        // A missing or non-numeric Sequence counts as 0. OrderBy is stable, so
                        // tables with equal sequences keep their configuration order.
                        if (!int.TryParse(s.GetAttribute("Sequence"), out sequence))
                        {
                            sequence = 0;
                        }
                        return sequence;
                    });

                    // When nothing qualifies, no SQL is run, result stays empty and the method
                    // falls through to "<tables/>".
                    if (result1 != null && result1.Count() > 0)
                    {
                        // For tables A and B this produces "<tables>\r\n\t<table name=\"A\"
                        // />\r\n\t<table name=\"B\" />\r\n</tables>". Aggregate is safe here only
                        // because the count check above guarantees at least one element.
                        var tableToSearch = string.Format("<tables>{0}\r\n</tables>",
                            result1.Select(s => string.Format("\r\n\t<table name=\"{0}\" />", s.GetAttribute("name")))
                            .Aggregate((current, next) => current + next));

                        // The batch does any work only if the cache machine row is active and not
                        // set to replicate everything, the database reports itself as a cache
                        // client, and Replication_IsGlobalReplicationDone returns non-zero.
                        // Otherwise @ret stays empty.
                        sb = new StringBuilder();
                        // Only {0} and {3} occur in the text: {0} becomes the parameter name
                        // @CacheMachineUid and {3} becomes the marker $DBSQL$. Candidates are
                        // removed for these reasons: add or normal actions still inside the purge
                        // interval, Person or Patient rows modified after @EndDateTime, the
                        // generated per-table checks, filter and queue state, and pending queue
                        // rows. The empty CATCH discards errors, so a failure yields an empty list
                        // rather than an exception. Example: LastPurgeDate 10:00 with a 24 hour
                        // interval gives an @EndDateTime of 10:00 the previous day.
                        sb.AppendFormat(@"
SET NOCOUNT ON;
DECLARE @ret TABLE
(
	idToDelete [UNIQUEIDENTIFIER]
)

DECLARE @ReplicateEverything [BIT],
	@Inactive [BIT],
	@IsGlobalReplicationDone [BIT]

SELECT @ReplicateEverything = 0,
	@Inactive = 0,
	@IsGlobalReplicationDone = 0

-- Bail if we're to replicate everything
IF EXISTS (
	SELECT TOP 1 *
	FROM [ViewListCacheMachine]
	WHERE [CacheMachineUid] = {0}
		AND [ReplicateEverything] = @ReplicateEverything
		AND [Inactive] = @Inactive
          )
-- Make sure this never runs on the master server
	AND ( [dbo].[IsCacheClient]() <> 0 )
BEGIN
	EXEC @IsGlobalReplicationDone = [Replication_IsGlobalReplicationDone] 0, 0
END

-- initial replication is complete
IF @IsGlobalReplicationDone <> 0
BEGIN
	-- Get practice setting value for appoint window
	DECLARE @initialCompleteDateTime [datetime],
		@LastPurgeDate [datetime],
		@psHours AS [INT] = [dbo].[Replication_GetPurgeObjectInterval]({0}),
		@EndDateTime [DATETIME],
		@ProcessDateTime [DATETIME],
		@addAction [smallint],
		@normalAction [smallint],
		@purgeAction [smallint],
		@TableToSearchXML [XML],
		@PatientToSearchXML [XML],
		@setting [varchar](256) = 'Replication.GlobalReplicationComplete',
		@IsCompleted [BIT],
		@IsApproved [BIT]

	SELECT @ProcessDateTime = GETUTCDATE(),
		@normalAction = 0,
		@addAction = 1,
		@purgeAction = 2,
		@IsCompleted = 0,
		@IsApproved = 0,
		@TableToSearchXML = CONVERT(XML, @TableToSearch),
		@PatientToSearchXML = CONVERT(XML, @PatientToSearch)

	BEGIN TRY
		CREATE TABLE #PatientToPurge
		(
			[CacheMachineUid] [uniqueidentifier],
			[PersonUid] [uniqueidentifier],
			[Action] [smallint],
			[CurrentAction] [smallint],
			[PurgeDate] [datetime]
		)

		CREATE NONCLUSTERED INDEX [IDX_#PatientToPurge_CacheMachineUid_PersonUid] ON #PatientToPurge
		(
			[CacheMachineUid] ASC,
			[PersonUid] ASC
		)

		DECLARE @FilterToSearch_TBL TABLE
		(
			[TableName] [varchar](256)
		)

		SELECT @initialCompleteDateTime = COALESCE([DateTimeValue], [LastModifiedDate])
		FROM [ReplicationSettings]
		WHERE [GuidValue] = {0}
			AND [Name] = @setting

		UPDATE [ReplicationFilter]
			SET [PurgeDate] = COALESCE(@initialCompleteDateTime, [LastSyncDate], [LastModifiedDate]),
			[LastPurgeSyncReceivedAnchor] = [LastSyncReceivedAnchor]
		WHERE [CacheMachineUid] = {0}
			AND [TableName] = @TableName
			AND [PurgeDate] IS NULL

		SELECT @LastPurgeDate = [PurgeDate] 
		FROM [ReplicationFilter]
		WHERE [CacheMachineUid] = {0}
			AND [TableName] = @TableName

		SET @EndDateTime = DATEADD(hh, -@psHours, @LastPurgeDate)

		INSERT  @FilterToSearch_TBL
		SELECT	x.n.value ('@name', '[varchar](256)') AS TableName
		FROM @TableToSearchXML.nodes('tables/table') AS x(n)

		INSERT #PatientToPurge
		SELECT x.n.value ('@CacheMachineUid', '[uniqueidentifier]') AS [CacheMachineUid],
			x.n.value ('@PatientUid', '[uniqueidentifier]') AS [PersonUid],
			x.n.value ('@Action', '[smallint]') AS [Action],
			x.n.value ('@CurrentAction', '[smallint]') AS [CurrentAction],
			COALESCE (x.n.value ('@PurgeDate', '[datetime]'), @LastPurgeDate) AS [PurgeDate]
		FROM @PatientToSearchXML.nodes('tables/table') AS x(n)

		DELETE #PatientToPurge
		WHERE [Action] IN (@addAction, @normalAction)
			AND DATEADD(hour, @psHours, COALESCE([PurgeDate], @initialCompleteDateTime)) > @ProcessDateTime

		DELETE #PatientToPurge
		FROM [Person] AS t WITH(NOLOCK)
			INNER JOIN #PatientToPurge AS t1 ON t.[PersonUid] = t1.[PersonUid]
		WHERE t.[LastModifiedDate] > @EndDateTime

		DELETE #PatientToPurge
		FROM [Patient] AS t WITH(NOLOCK)
			INNER JOIN #PatientToPurge AS t1 ON t.[PersonUid] = t1.[PersonUid]
		WHERE t.[LastModifiedDate] > @EndDateTime

{3}		----- Check filter and queue -----
		DELETE t1
		FROM [ReplicationFilter] AS t WITH (NOLOCK)
			INNER JOIN #PatientToPurge AS t1 ON t.[CacheMachineUid] = t1.[CacheMachineUid]
			INNER JOIN @FilterToSearch_TBL AS t2 ON t.[TableName] = t2.[TableName]
			INNER JOIN #PatientToPurge AS t3 ON t1.[PersonUid] = t3.[PersonUid]
			LEFT OUTER JOIN [ReplicationQueue] AS t4 WITH (NOLOCK)  ON t.[CacheMachineUid] = t4.[CacheMachineUid]
		WHERE t.[TableName] = t4.[TableName]
		AND @EndDateTime < t.[LastSyncDate]
			AND t4.[ReplicationQueueUid] IS NULL

		DELETE t1
		FROM [ReplicationFilter] AS t WITH (NOLOCK)
			INNER JOIN #PatientToPurge AS t1 ON t.[CacheMachineUid] = t1.[CacheMachineUid]
			INNER JOIN @FilterToSearch_TBL AS t2 ON t.[TableName] = t2.[TableName]
			INNER JOIN #PatientToPurge AS t3 ON t1.[PersonUid] = t3.[PersonUid]
			LEFT OUTER JOIN [ReplicationQueue] AS t4 WITH (NOLOCK) ON t.[CacheMachineUid] = t4.[CacheMachineUid] AND t.[TableName] = t4.[TableName]
		WHERE COALESCE (t1.[PurgeDate], t.[PurgeDate], @LastPurgeDate) > @ProcessDateTime
			AND t4.[ReplicationQueueUid] IS NULL

		DELETE t1
		FROM [ReplicationQueue] AS t WITH (NOLOCK)
			INNER JOIN #PatientToPurge AS t1 ON t.[CacheMachineUid] = t1.[CacheMachineUid]
			INNER JOIN @FilterToSearch_TBL AS t2 ON t.[TableName] = t2.[TableName]
			INNER JOIN #PatientToPurge AS t3 ON t1.[PersonUid] = t3.[PersonUid]

		INSERT @ret
		SELECT DISTINCT t1.[PersonUid] AS [idToDelete]
		FROM #PatientToPurge AS t
			INNER JOIN [ViewFindPatient] AS t1 ON t.[PersonUid] = t1.[PersonUid]
	END TRY
	BEGIN CATCH
	END CATCH

	DROP TABLE #PatientToPurge
END

SELECT CAST ((
	SELECT idToDelete AS '@uid'
	FROM @ret
	FOR XML PATH('table'), ROOT('tables')
	) AS VARCHAR (MAX)) AS [PatientToPurge]
", "@CacheMachineUid", "@TableToSearch", "@PatientToSearch", "$DBSQL$");
                        // Builds one DELETE per configured join path for each dependent table. Any
                        // patient with a row in that table changed after @EndDateTime is removed
                        // from the candidates.
                        sbDB = new StringBuilder();
                        foreach (var table in result1)
                        {
                            var tableName = table.GetAttribute("name");
                            // Person and Patient are skipped because the fixed batch text already
                            // has their LastModifiedDate checks.
                            if (!tableName.Equals("Person") && !tableName.Equals("Patient"))
                            {
                                var filterList = table.SelectNodes("Patient").OfType<XmlElement>().ToList();
                                if (filterList != null && filterList.Count() > 0)
                                {
                                    // The header line only labels the generated block inside the
                                    // batch text.
                                    sbDB.AppendFormat("\t\t----- {0} -----\r\n", tableName);
                                    foreach (var filter in filterList)
                                    {
                                        var tableList = filter.SelectNodes("table").OfType<XmlElement>().ToList();
                                        if (tableList != null && tableList.Count() > 0)
                                        {
                                            var tableDb = "t";
                                            // The database is resolved per table, so each
                                            // generated join can use a three-part [db]..[table]
                                            // name and span databases.
                                            var db = ReplicationConfigUtil.GetDBForTable(dbContext.Database, tableName);
                                            sbDB.AppendFormat(@"		DELETE #PatientToPurge
		FROM [{0}]..[{1}] AS {2} WITH(NOLOCK)
", db, tableName, tableDb);

                                            var preTableDb = tableDb;
                                            var tableFrom = string.Empty;
                                            // Aliases are numbered t1, t2, ... after the root
                                            // alias t. preTableDb tracks the last alias joined so
                                            // each link continues the chain.
                                            var i = 1;

                                            foreach (var cl in tableList)
                                            {
                                                // Trace with two children: a link with
                                                // foreignTableName X, localColumn L and
                                                // foreignColumn F emits "INNER JOIN [db]..[X] AS t1
                                                // ON t.[L] = t1.[F]", and i becomes 2. A following
                                                // child with tableName and localColumn P emits
                                                // "INNER JOIN #PatientToPurge AS t2 ON t1.[P] =
                                                // t2.[PersonUid]".
                                                tableFrom = tableDb + i.ToString();
                                                if (cl.HasAttribute("foreignTableName"))
                                                {
                                                    var fTableName = cl.GetAttribute("foreignTableName");

                                                    var localColumn = cl.GetAttribute("localColumn");
                                                    var foreignColumn = cl.GetAttribute("foreignColumn");
                                                    db = ReplicationConfigUtil.GetDBForTable(dbContext.Database, fTableName);

                                                    sbDB.AppendFormat(@"			INNER JOIN [{0}]..[{1}] AS {5} WITH (NOLOCK) ON {2}.[{3}] = {5}.[{4}]
", db, fTableName, preTableDb, localColumn, foreignColumn, tableFrom);
                                                    // The next link or the closing join attaches to this
                                                    // alias, not to the root table.
                                                    preTableDb = tableFrom;
                                                    i++;
                                                }

                                                if (cl.HasAttribute("tableName"))
                                                {
                                                    var localColumn = cl.GetAttribute("localColumn");
                                                    // The WHERE always tests the root table's
                                                    // LastModifiedDate (alias t), whatever the chain
                                                    // length. The blank line keeps successive statements
                                                    // apart.
                                                    sbDB.AppendFormat(
@"			INNER JOIN #PatientToPurge AS {2} ON {0}.[{1}] = {2}.[PersonUid]
		WHERE {3}.[LastModifiedDate] > @EndDateTime

", preTableDb, localColumn, tableFrom, tableDb);
                                                    // The first child with tableName closes the
                                                    // statement, so any later children in the list are
                                                    // ignored.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The generated statements are inserted after String.Format has run, so
                        // their text is never parsed as format placeholders.
                        sb.Replace("$DBSQL$", sbDB.ToString());

                        using (ObjectContext context = dbContext.GetObjectContext(GetType().ToString(), true))
                        {
                            DbObjectContextCommand command = null;
                            try
                            {
                                command = new DbObjectContextCommand(sb.ToString());
                                // The batch may scan large tables, hence a long timeout of 1800.
                                command.Timeout = 1800;
                                command.AddParameter("@CacheMachineUid", cacheMachineUid);
                                // @TableName picks the Person filter row, whose PurgeDate is
                                // initialised and then read as @LastPurgeDate.
                                command.AddParameter("@TableName", "Person");
                                command.AddParameter("@TableToSearch", tableToSearch);
                                command.AddParameter("@PatientToSearch", patientXML);
                                // The batch ends with one CAST column. When @ret is empty, FOR XML
                                // gives NULL, the cast to string yields null, and the fallback
                                // below applies.
                                result = context.ExecuteScalar(command) as string;
                            }
                            finally
                            {
                                command = null;
                            }
                        }
                    }
                }
                finally
                {
                    // The builders, node list and document are released whether or not the query
                    // succeeded; exceptions still propagate to the caller.
                    sbDB = null;
                    sb = null;
                    result1 = null;
                    xdoc = null;
                }
            }
            // Normalises "no purge candidates" to an empty tables element, so callers can always
            // parse the result.
            if (string.IsNullOrEmpty(result))
            {
                result = "<tables/>";
            }
            return result;
        }

        /// <summary>
        /// Packs every file in directoryName into a 7z archive, split into volumes of zipFileSize,
        /// written into that same directory. compressData gets the first volume as Base64.
        /// compressedFileName gets an XML manifest listing each volume, with the first one marked
        /// Processed. Errors are logged and rethrown.
        /// </summary>
        protected void Zip(string directoryName, string fileName, long zipFileSize, log4net.ILog logger,
            out string compressedFileName, out string compressData)
        {
            compressedFileName = string.Empty;
            compressData = string.Empty;
            try
            {
                if ((!string.IsNullOrEmpty(directoryName) && System.IO.Directory.Exists(directoryName))
                    || !string.IsNullOrEmpty(fileName))
                {
                    // The suffix is appended only once, so "data" and "data.7z" both name the
                    // archive "data.7z".
                    if (!fileName.EndsWith(".7z"))
                    {
                        fileName += ".7z";
                    }

                    SevenZip.SevenZipCompressor compressor = new SevenZip.SevenZipCompressor();
                    compressor.ArchiveFormat = SevenZip.OutArchiveFormat.SevenZip;
                    compressor.CompressionMode = SevenZip.CompressionMode.Create;
                    compressor.TempFolderPath = System.IO.Path.GetTempPath();
                    // VolumeSize makes the compressor split output into volumes of this many
                    // bytes.
                    compressor.VolumeSize = (Int32)zipFileSize;
                    compressor.DefaultItemName = fileName;
                    // The archive is created inside the directory being compressed, so its volumes
                    // sit beside the source files.
                    string archiveName = System.IO.Path.Combine(directoryName, fileName);

                    compressor.CompressDirectory(directoryName, archiveName);



                    var dir = new System.IO.DirectoryInfo(directoryName);
                    // Once they are archived, the .fmt and .dat inputs are deleted, leaving the
                    // archive volumes for the listing below.
                    ReplicationConfigUtil.DeleteFile(directoryName, "*.fmt", logger);
                    ReplicationConfigUtil.DeleteFile(directoryName, "*.dat", logger);

                    // The prefix match picks up every volume of this archive. Sorting by full path
                    // puts them in name order, so the first entry is the one sent now.
                    var fileList = dir.GetFiles(fileName + "*")
                        .OrderBy(s => s.FullName).ToList();

                    if (fileList != null && fileList.Count() > 0)
                    {
                        var dataFile = fileList.FirstOrDefault();
                        if (dataFile != null)
                        {
                            // Only the first volume's bytes travel in compressData. The rest are
                            // only listed in the manifest, marked Processed False.
                            compressData = LoadDataFile(dataFile.FullName, logger);

                            compressedFileName = string.Format("<{0}>\r\n{1}</{0}>",
                                "files", fileList.Select(s =>
                                string.Format("	<{0} {1}=\"{2}\" {3}=\"{4}\" {5}=\"{6}\" />\r\n",
                                "file", "name", s.FullName, "CreationTimeUtc", s.CreationTimeUtc.ToString(), "Processed",
                                bool.FalseString)).Aggregate((current, next) => current + next));

                            // The manifest is re-parsed so the entry for the volume already loaded
                            // can be flipped to Processed true before it is returned.
                            var file = string.Format("file[@name=\"{0}\"]", dataFile.FullName);
                            var xdoc = XElement.Parse(compressedFileName);
                            var f = xdoc.XPathSelectElement(file);
                            if (f != null)
                            {
                                XUtil.SetAttributeValue<bool>(f, "Processed", true, true);
                            }
                            compressedFileName = xdoc.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(logger, "Error occurs in " + GetType().ToString(), ex);
                // After logging, the exception is rethrown, so callers never receive a half-filled
                // manifest without an error.
                throw;
            }
        }

        /// <summary>
        /// Reads the whole file into memory and returns it Base64-encoded. A read failure is logged
        /// and returns an empty string instead of throwing, which Zip then passes on as empty
        /// compressData.
        /// </summary>
        protected string LoadDataFile(string fileName, log4net.ILog logger)
        {
            try
            {
                using (var fs = System.IO.File.OpenRead(fileName))
                {
                    var br = new System.IO.BinaryReader(fs);
                    var readBytes = new byte[4096];
                    using (var ms = new System.IO.MemoryStream())
                    {
                        int x = 0;
                        // Read returns the count actually read, and only that many bytes are
                        // copied, so a short final chunk adds no padding.
                        while ((x = br.Read(readBytes, 0, 4096)) > 0)
                        {
                            ms.Write(readBytes, 0, x);
                        }

                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(logger, string.Format("Error occurs in {0}, load file={1}",
                    GetType().ToString(), fileName), ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the ExportProcessSP attribute of the first processor child whose name equals the
        /// DownloadType of some table in tableToProcess. Example: a child &lt;p name="Full"
        /// ExportProcessSP="spX"/&gt; and &lt;tables&gt;&lt;table
        /// DownloadType="Full"/&gt;&lt;/tables&gt; give "spX". No match, or input not starting with
        /// "&lt;tables", gives an empty string.
        /// </summary>
        protected string ExportProcessSP(string tableToProcess, XElement processorElement)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(tableToProcess)
                && tableToProcess.StartsWith("<tables")
                && processorElement != null)
            {
                XElement v1 = null;
                try
                {
                    // The join pairs children by name = DownloadType, and Distinct removes repeats
                    // of the same processor element when several tables share a type. Malformed
                    // XML makes Parse throw out of this method, since the try has no catch.
                    v1 = processorElement.Elements()
                        .Join(XElement.Parse(tableToProcess).Elements(),
                        s => XUtil.GetAttributeValue<string>(s, "name", string.Empty),
                        t => XUtil.GetAttributeValue<string>(t, "DownloadType", string.Empty),
                        (s, t) => s)
                        .Distinct()
                        .FirstOrDefault();
                    if (v1 != null)
                    {
                        result = XUtil.GetAttributeValue<string>(v1, "ExportProcessSP", string.Empty);
                    }
                }
                finally
                {
                    // The finally only clears the local reference; it does not stop exceptions.
                    v1 = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same matching as ExportProcessSP, name against DownloadType, but returns the
        /// ProcessSP attribute. The example there yields the element's ProcessSP value, or an empty
        /// string when it has none.
        /// </summary>
        protected string ProcessSP(string tableToProcess, XElement processorElement)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(tableToProcess)
                && tableToProcess.StartsWith("<tables")
                && processorElement != null)
            {
                XElement v1 = null;
                try
                {
                    v1 = processorElement.Elements()
                        .Join(XElement.Parse(tableToProcess).Elements(),
                        s => XUtil.GetAttributeValue<string>(s, "name", string.Empty),
                        t => XUtil.GetAttributeValue<string>(t, "DownloadType", string.Empty),
                        (s, t) => s)
                        .Distinct()
                        .FirstOrDefault();
                    if (v1 != null)
                    {
                        result = XUtil.GetAttributeValue<string>(v1, "ProcessSP", string.Empty);
                    }
                }
                finally
                {
                    v1 = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the given column from the first row of the named table. It returns null when the
        /// dataset has no tables, the table is absent or empty, or the value is DBNull; other rows
        /// are never read.
        /// </summary>
        protected object GetData(PrmDataSet ds, string tableName, string column)
        {
            object result = null;
            if (ds != null && ds.Tables.Count > 0)
            {
                var table = ds.Tables[tableName];
                if (table != null && table.Rows.Count > 0)
                {
                    var row = table.Rows[0];
                    // DataRow.IsNull throws for a column name the table does not define, so only a
                    // missing table or row is handled quietly.
                    if (!row.IsNull(column))
                    {
                        result = row[column];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Joins Guids with commas and stops after numberToInclude + 1 entries. Example: 2 with
        /// five Guids appends g1 (counter 2 to 1), g2 (1 to 0), then g3, hits 0 and stops, giving
        /// "g1,g2,g3". Zero or a negative count gives one Guid; a null or empty list gives an empty
        /// string.
        /// </summary>
        private string buildGuidListForTrace(List<Guid> guidList, int numberToInclude)
        {
            // This function is to help trace the problem for not balance queue issue.
            // If queue is not balanced we could see value of first N values of queue.
            // With this trace we could verify our script.

            if (guidList == null)
            {
                return string.Empty;
            }

            try
            {
                var guidBuilder = new StringBuilder();
                foreach (var guid in guidList)
                {
                    if (guidBuilder.Length > 0)
                    {
                        // Separate each Guid by a comma.
                        guidBuilder.Append(",");
                    }

                    guidBuilder.Append(guid.ToString());
                    // The check follows the append, which is why one more Guid than
                    // numberToInclude is written.
                    if (numberToInclude <= 0)
                        break;
                    numberToInclude--;
                }

                var result = guidBuilder.ToString();
                return result;
            }
            catch
            {
                // Any thing wrong just return empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Handles a channel fault or close. It pulls the session id and remote URI when sender is
        /// an IContextChannel and logs a message, with "N/A" for any value it could not read. It
        /// then throws ReplicationShutdownException to whoever raised the event.
        /// </summary>
        private void faultedHandler(object sender, EventArgs e)
        {
            string channelSessionID = string.Empty;
            string remoteAddress = string.Empty;
            string errorMessage;
            try
            {
                // Any failure reading channel details, including a sender of another type, is
                // swallowed so the message and exception are still produced.
                if (sender != null)
                {
                    channelSessionID = ((IContextChannel)sender).SessionId;
                    var ea = ((IContextChannel)sender).RemoteAddress;
                    if (ea != null)
                    {
                        remoteAddress = ea.Uri.ToString();
                    }
                }
            }
            catch { }

            errorMessage = string.Format("Request channel ({0}, {1}) faulted or closed.",
                !string.IsNullOrEmpty(channelSessionID) ? channelSessionID : "N/A",
                !string.IsNullOrEmpty(remoteAddress) ? remoteAddress : "N/A");

            try
            {
                var tracceLogger = Logging.MyAppLogger;
                Logging.LogMessage(tracceLogger, errorMessage, null);
            }
            catch { }
            // The throw is outside both try blocks, so it is raised even if logging fails.
            throw new ReplicationShutdownException(errorMessage);
        }

        /// <summary>
        /// Hands the channel back to WCFConnectionCache, closing it as well when disposeAndClose is
        /// true. Errors from the cache are swallowed. The flag is always reset to false, and null
        /// is returned so a caller can write channel = DisposeConnection(channel, ref flag) to drop
        /// its reference.
        /// </summary>
        public static WCFClientChannel<IReplicationUtilities> DisposeConnection(WCFClientChannel<IReplicationUtilities> utilities,
            ref bool disposeAndClose)
        {
            if (utilities != null)
            {
                try
                {
                    if (disposeAndClose)
                    {
                        WCFConnectionCache.DisposeAndCloseClient(utilities);
                    }
                    else
                    {
                        WCFConnectionCache.DisposeClient(utilities);
                    }
                }
                catch { }
                utilities = null;
            }
            // The reset happens even for a null channel, so a stale close request never carries
            // over to the next call.
            disposeAndClose = false;
            return null;
        }


        /// <summary>
        /// Same disposal rules as the IReplicationUtilities overload, for IClientCacheManager
        /// channels: close only when asked, swallow errors, reset the flag, return null.
        /// </summary>
        public static WCFClientChannel<IClientCacheManager> DisposeConnection(WCFClientChannel<IClientCacheManager> utilities,
            ref bool disposeAndClose)
        {
            if (utilities != null)
            {
                try
                {
                    if (disposeAndClose)
                    {
                        WCFConnectionCache.DisposeAndCloseClient(utilities);
                    }
                    else
                    {
                        WCFConnectionCache.DisposeClient(utilities);
                    }
                }
                catch { }
                utilities = null;
            }
            disposeAndClose = false;
            return null;
        }
    }
}
