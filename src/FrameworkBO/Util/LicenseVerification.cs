/*
 * Checks a database's contents against an XML license stored as a product parameter. Violations
 * are reported as HTML fragments, and when asked, records are deactivated or unlicensed until the
 * counts fit. ValidateDatabase is the entry point: it loads the license through GetLicense, then
 * runs the provider, user-asset, add-in and licensed-table checks in that order. Each check writes
 * its own table into a shared StringBuilder, but only when it finds a violation. The count methods
 * query through an object context opened per call, and the Validate and Fix methods reuse them to
 * compare actual usage with licensed counts. A static, lock-guarded dictionary remembers databases
 * that passed, so they are not rechecked for an hour.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.Security;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Neo.Core;
using Neo.Core.Qualifiers;
using System.Reflection;

namespace FrameworkBO.Util
{
    /// <summary>
    /// Stateless apart from the static validationList, so instances can be created freely; every
    /// public method opens and disposes its own object context.
    /// </summary>
    public class LicenseVerification
    {
        /// <summary>
        /// Key is "server/database" and value is the local time of the last validation that
        /// produced no report text; shared by all instances and only touched inside the lock in
        /// ValidateDatabase.
        /// </summary>
        protected static Dictionary<string, DateTime> validationList = new Dictionary<string, DateTime>();

        public LicenseVerification()
        {
        }

        /// <summary>
        /// Returns the Count attribute of the license Asset whose Name equals productCode exactly;
        /// returns 0 when the license is missing, blank or unparseable, or when no such asset
        /// exists. Any error text GetLicense writes to sb is discarded here.
        /// </summary>
        public int GetLicenseCount(IDBContext dbContext, string productCode)
        {
            string connectionName = productCode + "LicenseCounts";
            using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
            {
                StringBuilder sb = new StringBuilder();
                XmlDocument license = GetLicense(localContext, sb);
                if (license == null)
                {
                    return 0;
                }
                
                // The name match is case-sensitive and uses productCode as given, whereas
                // ValidateUserAssetCount upper-cases the asset name before looking it up.
                XmlElement licenseCount = (XmlElement)license.SelectSingleNode("/License/Asset[@Name=\"" + productCode + "\"]");
                if (licenseCount == null)
                {
                    return 0;
                }

                // A missing Count attribute gives the default 0.
                return XmlUtil.GetAttributeValue(licenseCount, "Count", 0);
            }
        }

        /// <summary>
        /// Counts active UserPRM rows whose per-feature flag column is 1, leaving out the row for
        /// personUid. The validators pass Guid.Empty, which leaves out only a row whose PersonUid
        /// is the empty Guid.
        /// </summary>
        public int GetLicenseCounts(string featureName, IDBContext dbContext, Guid personUid)
        {
            string connectionName = featureName + "LicenseCounts";
            using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
            {
                // A column name cannot be a SQL parameter, so it is bracket-quoted with any ']'
                // doubled; e.g. "ICSSig" becomes "[ICSSigLicense]". The same quoted name is used
                // in both the COUNT and the WHERE clause.
                string licenseColumn = "[" + (featureName + "License").Replace("]", "]]") + "]";
                string sqlCount = "SELECT COUNT(" + licenseColumn + ") FROM UserPRM " +
                    "WHERE Inactive = 0 AND PersonUid <> @personUid AND " + licenseColumn + " = 1";
                List<System.Data.IDataParameter> parameters = new List<System.Data.IDataParameter>();
                parameters.Add(new System.Data.SqlClient.SqlParameter("@personUid", personUid));
                object result = localContext.ExecuteScalar(sqlCount, parameters);
                // Guards against a DBNull scalar; otherwise the COUNT result is unboxed as int.
                return (result == DBNull.Value) ? 0 : (int)result;
            }
        }

        /// <summary>
        /// Fixed-feature wrapper over GetLicenseCounts, reading the ICSSigLicense column.
        /// </summary>
        public int ICSSigLicenseCounts(IDBContext dbContext, Guid personUid)
        {
            return GetLicenseCounts("ICSSig", dbContext, personUid);
        }

        /// <summary>
        /// Fixed-feature wrapper over GetLicenseCounts, reading the DralanoMobileLicense column.
        /// </summary>
        public int DralanoMobileLicenseCounts(IDBContext dbContext, Guid personUid)
        {
            return GetLicenseCounts("DralanoMobile", dbContext, personUid);
        }

        /// <summary>
        /// Counts distinct providers that are active in ProviderDirectory, ProviderEPCS and UserPRM
        /// and whose ServiceLevelList contains the text "ControlledSubstance", leaving out
        /// providerUid.
        /// </summary>
        public int EPCSLicenseCounts(IDBContext dbContext, Guid providerUid)
        {
            String featureName = ProductFeatures.FeatureList.Stores.EPCS.ToString();
            string connectionName = featureName + "LicenseCounts";
            using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
            {
                // The inner GROUP BY collapses a provider with several matching directory or EPCS
                // rows to one row, so the outer COUNT(*) counts providers, not joined rows; e.g.
                // two directory rows for one provider count as 1.
                string sqlCount = "SELECT COUNT(*) FROM (" +
                                  "SELECT pd.ProviderUid FROM ProviderDirectory pd " +
                                  "INNER JOIN ProviderEPCS cs ON cs.ProviderUid = pd.ProviderUid " +
                                  "INNER JOIN UserPRM usr ON usr.PersonUid = pd.ProviderUid " +
                                  "WHERE pd.Inactive = 0 AND cs.Inactive = 0 AND usr.Inactive = 0 " + 
                                  "AND pd.providerUid != @providerUid " +
                                  "AND CHARINDEX('ControlledSubstance', pd.ServiceLevelList) > 0 " + 
                                  "GROUP BY pd.ProviderUid) AS tab";
                List<System.Data.IDataParameter> parameters = new List<System.Data.IDataParameter>();
                parameters.Add(new System.Data.SqlClient.SqlParameter("@providerUid", providerUid));
                object result = localContext.ExecuteScalar(sqlCount, parameters);
                return (result == DBNull.Value) ? 0 : (int)result;
            }
        }


        /// <summary>
        /// Counts active providers of one role, each joined to an active UserPRM row and leaving
        /// out providerUid. Patient role ignores fte and providerLicense. Otherwise fte chooses
        /// between FTE IS NULL and IS NOT NULL, and providerLicense chooses between "no license"
        /// and "has these license bits".
        /// </summary>
        public int ProviderCounts(IDBContext dbContext, Guid providerUid, bool fte, ProviderBase.ProviderRoleIDs providerRoleID, ProviderBase.ProviderLicenses providerLicense)
        {
            string connectionName = "ProviderCounts";
            using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
            {
                List<System.Data.IDataParameter> parameters = new List<System.Data.IDataParameter>();
                parameters.Add(new System.Data.SqlClient.SqlParameter("@providerUid", providerUid));
                // The role enum is sent as a short to match the SQL parameter type used for the
                // license below.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@providerRoleID", (short)providerRoleID));
                string sqlCount;
                // Patient branch: only role and active flags filter, so callers' fte and license
                // arguments have no effect here.
                if (providerRoleID == ProviderBase.ProviderRoleIDs.Patient)
                {
                    sqlCount = "SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid " +
                        "WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID " +
                        "AND p.Inactive = 0 AND u.Inactive = 0";
                }
                else if (providerLicense == ProviderBase.ProviderLicenses.None)
                {
                    // License None matches rows whose ProviderLicense is NULL or 0, via ISNULL.
                    if (!fte)
                    {
                        sqlCount = "SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid " +
                            "WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID " +
                            "AND ISNULL(p.ProviderLicense, 0) = 0 AND p.FTE IS NULL " +
                            "AND p.Inactive = 0 AND u.Inactive = 0";
                    }
                    else
                    {
                        sqlCount = "SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid " +
                            "WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID " +
                            "AND ISNULL(p.ProviderLicense, 0) = 0 AND p.FTE IS NOT NULL " +
                            "AND p.Inactive = 0 AND u.Inactive = 0";
                    }
                }
                else
                {
                    if (!fte)
                    {
                        // The bitwise test requires every bit of providerLicense to be set; e.g. a
                        // stored value of 3 against a requested 1 gives 3 & 1 = 1, a match, while
                        // a stored 2 gives 0 and is excluded.
                        sqlCount = "SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid " +
                            "WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID " +
                            "AND p.ProviderLicense & @providerLicense = @providerLicense AND p.FTE IS NULL " +
                            "AND p.Inactive = 0 AND u.Inactive = 0";
                    }
                    else
                    {
                        sqlCount = "SELECT COUNT(*) FROM Provider p INNER JOIN UserPRM u ON p.PersonUid = u.PersonUid " +
                            "WHERE p.PersonUid <> @providerUid AND p.ProviderRoleID = @providerRoleID " +
                            "AND p.ProviderLicense & @providerLicense = @providerLicense AND p.FTE IS NOT NULL " +
                            "AND p.Inactive = 0 AND u.Inactive = 0";
                    }
                    // Added only in this branch because only these two queries reference
                    // @providerLicense.
                    parameters.Add(new System.Data.SqlClient.SqlParameter("@providerLicense", (short)providerLicense));
                }
                object result = localContext.ExecuteScalar(sqlCount, parameters);
                return (result == DBNull.Value) ? 0 : (int)result;
            }
        }


        /// <summary>
        /// Calls the registration service with the same false argument RegisterDatabase uses, so
        /// both methods currently behave identically.
        /// </summary>
        public bool Relicense(IDBContext dbContext)
        {
            return FrameworkBO.WebServices.RegistrationSvc.CallRegistration(dbContext, false);
        }

        /// <summary>
        /// Returns null when license validation is turned off or the database passed within the
        /// last hour. Returns "&lt;nolicense /&gt;" plus the reason when no usable license is
        /// stored. Otherwise returns the concatenated HTML of every failing check, where an empty
        /// string means a pass. With fixLicense the checks also change data, but their reports show
        /// the counts taken before the fix.
        /// </summary>
        public string ValidateDatabase(IDBContext dbContext, bool fixLicense)
        {
            // The runtime context is read from AppDomain data and cast directly, so it must have
            // been stored there before this is called.
            ServerRuntimeContext runtimeContext = (ServerRuntimeContext)System.AppDomain.CurrentDomain.GetData("RuntimeContext");
            if (!runtimeContext.ValidateLicense)
            {
                return null;
            }

            string key = string.Format("{0}/{1}", dbContext.Server, dbContext.Database);
            DateTime date;
            StringBuilder sb = new StringBuilder();
            // The lock covers the cache lookup and all the database work, so concurrent
            // validations, even of different databases, run one at a time and a key cannot be
            // checked twice at once.
            lock (validationList)
            {
                if (validationList.TryGetValue(key, out date))
                {
                    // Example: a pass recorded at 10:00 makes a call at 10:30 return null at once;
                    // a call at 11:05 falls through, removes the entry and validates again.
                    DateTime test = date.AddHours(1.0);
                    if (test.CompareTo(DateTime.Now) > 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Removing the expired entry keeps the Add below from throwing on a
                        // duplicate key when this run passes again.
                        validationList.Remove(key);
                    }
                }
                string connectionName = "ValidateDatabase";
                using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
                {
                    // GetLicense's error lines land in sb, so they follow the "<nolicense />"
                    // marker in the returned text.
                    XmlDocument license = GetLicense(localContext, sb);
                    if (license == null)
                    {
                        return "<nolicense />" + sb.ToString();
                    }
                    // Provider and user-asset checks take dbContext and open their own contexts,
                    // while the add-in and table checks share localContext, whose pending changes
                    // they save themselves.
                    ValidateProviders(dbContext, sb, license, fixLicense);
                    ValidateLicenseCounts(dbContext, sb, license, fixLicense);
                    ValidateAddIns(localContext, sb, license, fixLicense);
                    ValidateLicensedTables(localContext, sb, license, fixLicense);
                }
                // Only a run with no report text is cached; failing databases are revalidated on
                // every call, even after a fix.
                if (sb.Length == 0)
                {
                    validationList.Add(key, DateTime.Now);
                }
            }
            return sb.ToString();
        }

        public bool RegisterDatabase(IDBContext dbContext)
        {
            return FrameworkBO.WebServices.RegistrationSvc.CallRegistration(dbContext, false);
        }

        /// <summary>
        /// Finds the "Client" app-server row for this server name and port, or creates one filled
        /// with database, service, install-path and assembly-version details. An existing row gets
        /// only its service, path, version and UTC LastConnectedDate refreshed. Returns true
        /// whenever SaveChanges does not throw.
        /// </summary>
        public bool RegisterAppserver(IDBContext DBContext)
        {
            using (ObjectContext localContext = DBContext.GetObjectContext(this.GetType().ToString(), true))
            {
                string server = ((ServerContext)ServerRuntimeContext.CurrentRuntimeContext).Server;
                int port = ((ServerContext)ServerRuntimeContext.CurrentRuntimeContext).Port;
                string Type = "Client";

                var appServerFactory = new ListAppServerFactory(localContext);
                // Server, port and the type string together identify the row; a change of port
                // therefore creates a new row instead of updating the old one.
                var appServer = appServerFactory.FindFirst("Type={0} AND AppServerName={1} AND Port={2}", new object[] { Type, server, port });
                if (appServer == null)
                {
                    appServer = appServerFactory.CreateObject();
                    appServer.Type = Type;
                    appServer.AppServerName = ((ServerContext)ServerRuntimeContext.CurrentRuntimeContext).Server;
                    appServer.Port = ((ServerContext)ServerRuntimeContext.CurrentRuntimeContext).Port;
                    appServer.DBServerName = DBContext.Server;
                    appServer.DBName = DBContext.Database;
                    appServer.AppServiceName = ServerRuntimeContext.CurrentRuntimeContext.ServiceName;
                    appServer.InstallPath = AppDomain.CurrentDomain.BaseDirectory;
                    appServer.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                }
                else
                {
                    appServer.AppServiceName = ServerRuntimeContext.CurrentRuntimeContext.ServiceName;
                    appServer.InstallPath = AppDomain.CurrentDomain.BaseDirectory;
                    appServer.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    appServer.LastConnectedDate = DateTime.Now.ToUniversalTime();
                }
                localContext.SaveChanges(true, 30);
            }

            return true;
        }


        /// <summary>
        /// Returns false and appends an explanatory line plus "&lt;BR&gt;" when the license has no
        /// Asset with exactly this name; otherwise true with nothing appended.
        /// </summary>
        private bool ValidateRCTest(StringBuilder sb, XmlDocument license)
        {
            string rcAssetName = "PRM 2016 Test";
            XmlElement asset = (XmlElement)license.SelectSingleNode("License/Asset[@Name='" + rcAssetName + "']");
            if (asset == null)
            {
                sb.AppendLine("This database is not properly licensed for use as a PRM 2016 Release Candidate")
                  .AppendLine("<BR>");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the "RegistrationCustomerLicense" product parameter and parses its XMLValue. The
        /// three failure cases (no parameter, blank value, XML that does not parse) each append one
        /// line to sb and return null, which callers treat as "no license".
        /// </summary>
        protected XmlDocument GetLicense(ObjectContext context, StringBuilder sb)
        {
            var paramFactory = new ListProductParameterFactory(context);
            var productParam = paramFactory.FindFirst("ParameterName={0}", new object[] { "RegistrationCustomerLicense" });
            if (productParam == null)
            {
                sb.AppendLine("The License Key is missing from the database");
                return null;
            }
            else if (string.IsNullOrEmpty(productParam.XMLValue))
            {
                sb.AppendLine("The License Key in the database is blank");
                return null;
            }
            XmlDocument licenseDoc = new XmlDocument();
            try
            {
                licenseDoc.LoadXml(productParam.XMLValue);
            }
            catch (Exception ex)
            {
                // The parser's exception message is kept in the report so the cause of the bad XML
                // is visible.
                sb.AppendLine("The License Key is not valid because of " + ex.Message);
                return null;
            }

            return licenseDoc;
        }

        /// <summary>
        /// Driven by an embedded XML resource listing tables and rows, each row giving a uid and
        /// the value its column must hold. A row is flagged when the column differs from that
        /// value. It is also flagged when the table has an Inactive column, the row is active, and
        /// the license gives its value a zero or missing Count. Rows that do not exist in the
        /// database are skipped.
        /// </summary>
        protected void ValidateLicensedTables(ObjectContext objectContext, StringBuilder sb, XmlDocument license, bool fixLicense)
        {
            StringBuilder sbtemp = new StringBuilder();
            CreateHTMLTable(sbtemp, "The license was invalid because of an data configuration error or item active but not licensed");

            bool result = true;
            XmlDocument document = ResourceLoader.GetEmbeddedXmlDocument(this.GetType(), "WebServices.LicenseVerification.xml");

            foreach (XmlElement table in document.SelectNodes("tables/table"))
            {
                // Each table element names the entity table, a column holding the licensed value
                // and a column used for display in the report; the primaryKey attribute is read
                // but the entity map's primary key is used instead.
                string tableName = XmlUtil.GetAttributeValue<string>(table, "name", null);
                string primaryKeyName = XmlUtil.GetAttributeValue<string>(table, "primaryKey", null);
                string columnName = XmlUtil.GetAttributeValue<string>(table, "column", null);
                string nameColumn = XmlUtil.GetAttributeValue<string>(table, "nameColumn", null);

                List<Guid> guidList = new List<Guid>();
                foreach (XmlElement row in table.SelectNodes("row"))
                {
                    // A row without a uid attribute contributes the empty Guid.
                    Guid uid = XmlUtil.GetAttributeValue<Guid>(row, "uid", default(Guid));
                    guidList.Add(uid);
                }

                IEntityMap entitymap = ObjectContext.EntityMapFactory.GetMap(tableName);

                var q = new DynamicQualifier();
                q.AppendInCondition(entitymap.PrimaryKeyColumn, guidList.ToArray());
                var fs = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(tableName));
                fs.Qualifier = q.Qualifer;
                // The returned list is not used; the call matters only for its effect on
                // objectContext before the per-row GetObjectFromTable lookups.
                objectContext.GetObjects(fs, false, GetObjectsRules.All, -1);

                foreach (XmlElement row in table.SelectNodes("row"))
                {
                    Guid uid = XmlUtil.GetAttributeValue<Guid>(row, "uid", default(Guid));
                    string value = XmlUtil.GetAttributeValue<string>(row, "value", null);

                    IEntityObject entityobject = objectContext.GetObjectFromTable(tableName, uid);
                    if (entityobject != null)
                    {
                        // Plain string comparison, so a case difference or a null column counts as
                        // misconfigured; with fixLicense the expected value is written back.
                        if (entityobject.GetProperty<string>(columnName) != value)
                        {
                            sbtemp.AppendFormat("<tr><td colspan=\"2\">{0} has misconfigured row</td><td>{1}</td></tr>", tableName, uid);
                            result = false;
                            if (fixLicense)
                            {
                                entityobject.SetProperty(columnName, value);
                            }
                        }
                    
                        if (entityobject.EntityMap.HasColumn("Inactive"))
                        {
                            bool inactive = entityobject.GetProperty<bool>("Inactive");
                            // The row's expected value doubles as the asset name looked up in the
                            // license.
                            XmlElement assetValue = (XmlElement)license.SelectSingleNode("License/Asset[@Name='" + value + "']");
                            int count = XmlUtil.GetAttributeValue<int>(assetValue, "Count", 0);

                            // Example: an active row whose value names an asset with Count 0 is
                            // reported as licensed 0, used 1, and with fixLicense is set inactive.
                            if (count == 0 && inactive == false)
                            {
                                CreateHTMLRow(sbtemp, tableName + " " + entityobject.GetProperty<string>(nameColumn), count, 1);
                                result = false;
                                if (fixLicense)
                                {
                                    entityobject.SetProperty("Inactive", true);
                                }

                            }
                        }
                    }
                }
            }
            // Nothing is appended or saved unless a row was flagged; with fixLicense all
            // corrections made above are saved together.
            if (!result)
            {
                sb.AppendLine(sbtemp.ToString());
                if (fixLicense)
                {
                    objectContext.SaveChanges(true, 30);
                }
            }
        }

        /// <summary>
        /// Checks eight limits (EMR and PM licenses, each for the Provider and OtherProvider roles,
        /// each with and without FTE) plus a fixed limit of one Patient-role test provider. A row
        /// is written for every limit, but the table is appended to sb only when at least one is
        /// exceeded. Each excess is passed to FixProviderLicense when fixLicense is set.
        /// </summary>
        protected void ValidateProviders(IDBContext dbContext, StringBuilder sb, XmlDocument license, bool fixLicense)
        {
            StringBuilder sbtemp = new StringBuilder();
            XmlElement emrProviders = (XmlElement)license.SelectSingleNode("License/EMRProviderCounts");
            XmlElement pmProviders = (XmlElement)license.SelectSingleNode("License/PMProviderCounts");
            bool result = true;
            CreateHTMLTable(sbtemp, "The license was invalid because of a provider violation");

            // Example: Physician="5" and 7 matching providers gives a red row, a failed result
            // and, with fixLicense, a request to inactivate 7 - 5 = 2 providers.
            int licCount = XmlUtil.GetAttributeValue<int>(emrProviders, "Physician", 0);
            int actualCount = ProviderCounts(dbContext, Guid.Empty, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR);
            CreateHTMLRow(sbtemp, "EMR Physician", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, actualCount - licCount);
                result = false;
            }
            licCount = XmlUtil.GetAttributeValue<int>(emrProviders, "PhysicianFTE", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, true, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR);
            CreateHTMLRow(sbtemp, "EMR Physician FTE", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, true, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.EMR, actualCount - licCount);
                result = false;
            }

            licCount = XmlUtil.GetAttributeValue<int>(emrProviders, "OtherProvider", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, false, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.EMR);
            CreateHTMLRow(sbtemp, "EMR Other Provider", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, false, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.EMR, actualCount - licCount);
                result = false;
            }
            licCount = XmlUtil.GetAttributeValue<int>(emrProviders, "OtherProviderFTE", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, true, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.EMR);
            CreateHTMLRow(sbtemp, "EMR Other Provider FTE", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, true, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.EMR, actualCount - licCount);
                result = false;
            }
            licCount = XmlUtil.GetAttributeValue<int>(pmProviders, "Physician", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM);
            CreateHTMLRow(sbtemp, "PM Physician", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, false, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM, actualCount - licCount);
                result = false;
            }
            licCount = XmlUtil.GetAttributeValue<int>(pmProviders, "PhysicianFTE", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, true, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM);
            CreateHTMLRow(sbtemp, "PM Physician FTE", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, true, ProviderBase.ProviderRoleIDs.Provider, ProviderBase.ProviderLicenses.PM, actualCount - licCount);
                result = false;
            }

            licCount = XmlUtil.GetAttributeValue<int>(pmProviders, "OtherProvider", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, false, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.PM);
            CreateHTMLRow(sbtemp, "PM Other Provider", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, false, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.PM, actualCount - licCount);
                result = false;
            }
            licCount = XmlUtil.GetAttributeValue<int>(pmProviders, "OtherProviderFTE", 0);
            actualCount = ProviderCounts(dbContext, Guid.Empty, true, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.PM);
            CreateHTMLRow(sbtemp, "PM Other Provider FTE", licCount, actualCount);
            if (actualCount > licCount)
            {
                if (fixLicense) FixProviderLicense(dbContext, true, ProviderBase.ProviderRoleIDs.OtherProvider, ProviderBase.ProviderLicenses.PM, actualCount - licCount);
                result = false;
            }


            // ProviderCounts ignores fte and license for the Patient role, so this counts all
            // active patient-role providers against a limit of 1. FixProviderLicense does apply
            // the FTE and license filters when choosing whom to inactivate.
            actualCount = ProviderCounts(dbContext, Guid.Empty, true, ProviderBase.ProviderRoleIDs.Patient, ProviderBase.ProviderLicenses.Prm);
            CreateHTMLRow(sbtemp, "Test Provider", 1, actualCount);
            if (actualCount > 1)
            {
                if (fixLicense) FixProviderLicense(dbContext, true, ProviderBase.ProviderRoleIDs.Patient, ProviderBase.ProviderLicenses.Prm, actualCount - 1);
                result = false;
            }
            sbtemp.AppendLine("</table>");
            if (!result)
            {
                sb.AppendLine(sbtemp.ToString());
            }
        }

        /// <summary>
        /// Runs both per-user flag checks and the EPCS check in turn without stopping at the first
        /// failure, so each gets its row and, with fixLicense, its correction; the table is
        /// appended only if one failed.
        /// </summary>
        protected void ValidateLicenseCounts(IDBContext dbContext, StringBuilder sb, XmlDocument license, bool fixLicense)
        {
            StringBuilder sbtemp = new StringBuilder();
            bool result = true;
            CreateHTMLTable(sbtemp, "The license was invalid because of a user based asset violation");

            if (!ValidateUserAssetCount(dbContext, sbtemp, license, "DralanoMobile", fixLicense))
            {
                result = false;
            }

            if (!ValidateUserAssetCount(dbContext, sbtemp, license, "ICSSig", fixLicense))
            {
                result = false;
            }

            if (!ValidateEPCSAssetCount(dbContext, sbtemp, license, "EPCS", fixLicense))
            {
                result = false;
            }
            sbtemp.AppendLine("</table>");
            if (!result)
            {
                sb.AppendLine(sbtemp.ToString());
            }

        }

        /// <summary>
        /// Looks up the license asset by the upper-cased name (e.g. "ICSSig" becomes "ICSSIG"),
        /// while the database column keeps the original case ("ICSSigLicense"). Returns true when
        /// usage is within the licensed count. The report row uses the counts taken before any fix.
        /// </summary>
        protected bool ValidateUserAssetCount(IDBContext dbContext, StringBuilder sbtemp, XmlDocument license, string assetName, bool fixLicense)
        {
            XmlElement assetValue = (XmlElement)license.SelectSingleNode("License/Asset[@Name='" + assetName.ToUpper() + "']");
            int licCount = XmlUtil.GetAttributeValue<int>(assetValue, "Count", 0);
            int actualCount = GetLicenseCounts(assetName, dbContext, Guid.Empty);

            if ((actualCount > licCount) && fixLicense)
            {
                string connectionName = assetName + "LicenseCounts";
                using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
                {
                    var fs = new FetchSpecification<UserPRM>(localContext);
                    var q = new DynamicQualifier();
                    q.AppendCondition("Inactive", false);
                    q.AppendCondition(assetName + "License", 1);
                    fs.Qualifier = q.Qualifer;

                    var upList = fs.GetObjects(false);

                    // Clears the flag on the first (actual - licensed) users in fetch order; e.g.
                    // licensed 10 and used 12 clears two users, and all changes are saved in one
                    // SaveChanges.
                    for (int i = 0; i < (actualCount - licCount); i++)
                    {
                        var up = upList[i];
                        up.SetProperty(assetName + "License", 0);
                    }
                    localContext.SaveChanges(true, 30);
                }
            }
            CreateHTMLRow(sbtemp, assetName, licCount, actualCount);
            return (licCount >= actualCount);
        }

        /// <summary>
        /// Same pattern as ValidateUserAssetCount but for EPCS providers. The fix keeps EPCS
        /// enabled for the first licCount distinct providers in fetch order and disables it on
        /// directory rows belonging to any other provider.
        /// </summary>
        protected bool ValidateEPCSAssetCount(IDBContext dbContext, StringBuilder sbtemp, XmlDocument license, string assetName, bool fixLicense)
        {
            XmlElement assetValue = (XmlElement)license.SelectSingleNode("License/Asset[@Name='" + assetName.ToUpper() + "']");
            int licCount = XmlUtil.GetAttributeValue<int>(assetValue, "Count", 0);
            int actualCount = EPCSLicenseCounts(dbContext, Guid.Empty);

            if ((actualCount > licCount) && fixLicense)
            {
                string connectionName = assetName + "LicenseCounts";
                using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
                {
                    var fs = new FetchSpecification<ProviderDirectory>(localContext);
                    var q = new DynamicQualifier();
                    q.AppendCondition("Inactive", false);
                    // The fix selects directory rows with a bitwise test on ServiceLevel and
                    // related-entity conditions, not with the ServiceLevelList text search
                    // EPCSLicenseCounts uses.
                    q.AppendCondition("ServiceLevel", DynamicQualifier.ComparisonType.BitwiseAnd, 2048);
                    q.AppendCondition("BusinessObject.IsEPCSEnabled", true);
                    q.AppendCondition("Provider.Person.UserPRMPerson.Inactive", false);
                    q.AppendCondition("Provider.ProviderEPCSProvider.Inactive", false);
                    fs.Qualifier = q.Qualifer;
                    var pdList = fs.GetObjects(false);

                    List<Guid> guidCount = new List<Guid>();
                    foreach (ProviderDirectory pd in pdList)
                    {
                        // Example with licCount 2 and rows for providers A, A, B, C, C: A and B
                        // are kept, A's second row is skipped as already kept, and both C rows get
                        // IsEPCSEnabled = false.
                        if (!guidCount.Contains(pd.ProviderUid))
                        {
                            if (guidCount.Count < licCount)
                            {
                                guidCount.Add(pd.ProviderUid);
                            }
                            else
                            {
                                pd.IsEPCSEnabled = false;
                            }
                        }
                    }

                    localContext.SaveChanges(true, 30);
                }
            }
            CreateHTMLRow(sbtemp, assetName, licCount, actualCount);
            return (licCount >= actualCount);
        }

        /// <summary>
        /// Driven by an embedded list of add-in product codes, each with the uid of its add-in row.
        /// Every listed add-in produces a report row. An active add-in whose product has a zero or
        /// missing licensed Count fails the check.
        /// </summary>
        protected void ValidateAddIns(ObjectContext objectContext, StringBuilder sb, XmlDocument license, bool fixLicense)
        {
            StringBuilder sbtemp = new StringBuilder();
            CreateHTMLTable(sbtemp, "The license was invalid because an Add In was active but not licensed");
            bool result = true;

            XmlDocument document = ResourceLoader.GetEmbeddedXmlDocument(this.GetType(), "WebServices.LicensedProducts.xml");
            foreach (XmlElement productCode in document.SelectNodes("LicenseProducts/AddIns/productcode"))
            {
                string pc = XmlUtil.GetAttributeValue<string>(productCode, "value", null);
                XmlElement assetValue = (XmlElement)license.SelectSingleNode("./Asset[@Name='" + pc + "']");
                int licCount = XmlUtil.GetAttributeValue<int>(assetValue, "Count", 0);

                Guid uid = XmlUtil.GetAttributeValue<Guid>(productCode, "uid", default(Guid));
                // Each uid in the resource is expected to exist; the result is dereferenced
                // without a null check.
                ListAddIn addIn = objectContext.GetObjectFromTable<ListAddIn>(uid);
                if (!addIn.Inactive && fixLicense)
                {
                    addIn.Inactive = true;
                }
                // The Used column is 1 for an active add-in and 0 for an inactive one.
                CreateHTMLRow(sbtemp, pc, licCount, (addIn.Inactive ? 0 : 1));
                if (!addIn.Inactive && licCount == 0)
                {
                    result = false;
                }
            }
            sbtemp.AppendLine("</table>");
            if (!result)
            {
                sb.AppendLine(sbtemp.ToString());
                // Changes are saved only when the check failed and fixLicense is set.
                if (fixLicense)
                {
                    objectContext.SaveChanges(true, 30);
                }
            }
        }


        /// <summary>
        /// Writes the reason line, a "&lt;BR&gt;", and the opening table tag with the
        /// Type/Licensed/Used header row; callers append rows and the closing tag themselves.
        /// </summary>
        protected void CreateHTMLTable(StringBuilder sb, string reason)
        {
            sb.AppendLine(reason).AppendLine("<BR>");
            sb.AppendLine("<table><tr><td>Type</td><td>Licensed</td><td>Used</td></tr>");
        }

        /// <summary>
        /// Writes one Type/Licensed/Used row; when usage exceeds the licensed count the row carries
        /// a red color attribute, e.g. licensed 5 and used 7 is red, while 5 and 5 is not.
        /// </summary>
        protected void CreateHTMLRow(StringBuilder sb, string assetName, int licenseCount, int actualCount)
        {
            if (actualCount > licenseCount)
            {
                sb.AppendFormat("<tr color=\"red\">");
            }
            else
            {
                sb.AppendFormat("<tr>");
            }
            sb.AppendFormat("<td>{0}</td><td>{1}</td><td>{2}</td>", assetName, licenseCount, actualCount);
            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// Selects active ViewProvider rows of the given role with an active user, FTE null or not
        /// null as fte asks, and ProviderLicense matching the grouped conditions on the requested
        /// license and Prm. It then inactivates the first numberToInactivate of them in fetch order
        /// and saves once.
        /// </summary>
        protected void FixProviderLicense(IDBContext dbContext, bool fte, ProviderBase.ProviderRoleIDs providerRoleID, ProviderBase.ProviderLicenses providerLicense, int numberToInactivate)
        {
            string connectionName = "ProviderCounts";
            using (ObjectContext localContext = dbContext.GetObjectContext(connectionName, true))
            {
                var fs = new FetchSpecification<ViewProvider>(localContext);
                var q = new DynamicQualifier();
                q.AppendCondition("Inactive", false);
                q.AppendCondition("ProviderRoleID", (int)providerRoleID);
                q.AppendCondition("IsActiveUser", true);
                if (fte)
                {
                    q.AppendCondition("FTE", DynamicQualifier.ComparisonType.IsNotNull, null);
                }
                else
                {
                    q.AppendCondition("FTE", null);
                }
                q.BeginGroupCondition(DynamicQualifier.ConjunctorType.And);
                q.AppendCondition("ProviderLicense", (int)providerLicense);
                q.AppendCondition("ProviderLicense", ProviderBase.ProviderLicenses.Prm);
                q.EndGroupCondition();
                fs.Qualifier = q.Qualifer;

                var providerList = fs.GetObjects(false);

                for (int i = 0; i < numberToInactivate; i++)
                {
                    // The view row's primary key values load the matching Provider entity, so
                    // Inactive is set on the Provider table rather than on the view.
                    var provider = localContext.GetObjectFromTable<Provider>(providerList[i].PrimaryKeyValues);
                    provider.Inactive = true;
                }
                localContext.SaveChanges(true, 30);
            }
        }

    }
}
