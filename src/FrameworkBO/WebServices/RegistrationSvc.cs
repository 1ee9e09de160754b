using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace FrameworkBO.WebServices
{
    /// <summary>
    /// The practice database's registration. The registration server (its address is the product
    /// parameter "RegistrationServiceUrl") registers a database and answers with the practice's
    /// customer number, name and licence, which are stored as product parameters of the database;
    /// the other calls read them back from there.
    /// </summary>
    public class RegistrationSvc : IRegistrationSvc
    {
        private const string ServiceUrlParameter = "RegistrationServiceUrl";
        private const string CustomerNumberParameter = "RegistrationCustomerNumber";
        private const string CustomerNameParameter = "RegistrationCustomerName";
        private const string TestLicenseParameter = "RegistrationTestLicense";
        private const string CustomerLicenseParameter = "RegistrationCustomerLicense";

        /// <summary>
        /// Asks the registration server to register the database (as a test database when
        /// testLicense is set) and stores its answer: customer number, name, test flag and the
        /// licence XML. Returns false, storing nothing, when no server address is set, the server
        /// cannot be reached or refuses, or its answer holds no licence; the reason is logged.
        /// </summary>
        /// <remarks>
        /// The request is an HTTP POST of the form fields CustomerNumber (the one stored, empty
        /// before the first registration), DatabaseServer, DatabaseName, AppServer, Version and
        /// TestLicense. The server answers
        /// &lt;Registration CustomerNumber=".." CustomerName=".." TestLicense="true|false"&gt;&lt;License&gt;..&lt;/License&gt;&lt;/Registration&gt;,
        /// or refuses with an HTTP error status whose body gives the reason.
        /// </remarks>
        public static bool CallRegistration(IDBContext dbContext, bool testLicense)
        {
            string database = dbContext.Server + "/" + dbContext.Database;
            using (ObjectContext context = dbContext.GetObjectContext("CallRegistration", true))
            {
                string serviceUrl = ListProductParameter.GetParameterValue<string>(context, ServiceUrlParameter);
                if (string.IsNullOrWhiteSpace(serviceUrl))
                {
                    Logging.LogError(Logging.MyLogger, "The database " + database + " was not registered: no registration server address is set (product parameter " + ServiceUrlParameter + ").");
                    return false;
                }

                var request = new NameValueCollection
                {
                    { "CustomerNumber", ListProductParameter.GetParameterValue<string>(context, CustomerNumberParameter) ?? string.Empty },
                    { "DatabaseServer", dbContext.Server },
                    { "DatabaseName", dbContext.Database },
                    { "AppServer", ServerRuntimeContext.CurrentRuntimeContext == null ? string.Empty : ServerRuntimeContext.CurrentRuntimeContext.Server },
                    { "Version", typeof(RegistrationSvc).Assembly.GetName().Version.ToString() },
                    { "TestLicense", testLicense ? "true" : "false" }
                };

                string answer;
                try
                {
                    using (var client = new WebClient())
                    {
                        answer = Encoding.UTF8.GetString(client.UploadValues(serviceUrl, "POST", request));
                    }
                }
                catch (WebException ex)
                {
                    Logging.LogError(Logging.MyLogger, "The registration server did not register the database " + database + ": " + GetReason(ex), ex);
                    return false;
                }

                XmlElement registration = XmlUtil.SafeLoadXml(answer, null, Logging.MyLogger).DocumentElement;
                XmlElement license = registration == null || registration.Name != "Registration"
                    ? null
                    : (XmlElement)registration.SelectSingleNode("License");
                if (license == null)
                {
                    Logging.LogError(Logging.MyLogger, "The registration server's answer for the database " + database + " holds no licence.");
                    return false;
                }

                ListProductParameter.SetParameterValue(context, CustomerNumberParameter, registration.GetAttributeValue<string>("CustomerNumber", null), false);
                ListProductParameter.SetParameterValue(context, CustomerNameParameter, registration.GetAttributeValue<string>("CustomerName", null), false);
                ListProductParameter.SetParameterValue(context, TestLicenseParameter, registration.GetAttributeValue("TestLicense", false), false);
                var factory = new ListProductParameterFactory(context);
                ListProductParameter licenseParameter = factory.FindFirst("ParameterName = {0}", CustomerLicenseParameter);
                if (licenseParameter == null)
                {
                    licenseParameter = factory.CreateObject(Guid.NewGuid());
                    licenseParameter.ParameterName = CustomerLicenseParameter;
                }
                licenseParameter.XMLValue = license.OuterXml;
                context.SaveChanges(true, 30);
                return true;
            }
        }

        /// <summary>
        /// The registration stored in the database; null when it holds neither a customer number
        /// nor a licence.
        /// </summary>
        public static RegistrationInfo GetRegistrationInfo(ObjectContext objectContext)
        {
            var factory = new ListProductParameterFactory(objectContext);
            ListProductParameter customerNumber = factory.FindFirst("ParameterName = {0}", CustomerNumberParameter);
            ListProductParameter license = factory.FindFirst("ParameterName = {0}", CustomerLicenseParameter);
            if (customerNumber == null && license == null)
            {
                return null;
            }

            return new RegistrationInfo
            {
                CustomerNumber = customerNumber?.StringValue,
                CustomerName = ListProductParameter.GetParameterValue<string>(objectContext, CustomerNameParameter),
                TestLicense = ListProductParameter.GetParameterValue<bool>(objectContext, TestLicenseParameter),
                CustomerLicense = license?.XMLValue
            };
        }

        RegistrationInfo IRegistrationSvc.GetRegistrationInfo(ObjectContext objectContext)
        {
            return GetRegistrationInfo(objectContext);
        }

        /// <summary>
        /// The registration of dbContext's database. A database with no registration counts as a
        /// test one. The job engine runs here when overrideJobEngine is set, or when the database
        /// lists this app server (the runtime context's server and port) as its "JobEngine".
        /// </summary>
        public RegistrationInfoDto GetRegistrationSettings(IDBContext dbContext, bool overrideJobEngine)
        {
            using (ObjectContext context = dbContext.GetObjectContext("GetRegistrationSettings", true))
            {
                RegistrationInfo registration = GetRegistrationInfo(context);
                ServerRuntimeContext runtimeContext = ServerRuntimeContext.CurrentRuntimeContext;
                return new RegistrationInfoDto
                {
                    CustomerNumber = registration?.CustomerNumber,
                    CustomerName = registration?.CustomerName,
                    IsTestLicense = registration == null || registration.TestLicense,
                    DatabaseName = dbContext.Database,
                    ServerName = dbContext.Server,
                    IsJobEngineRunning = overrideJobEngine
                        || (runtimeContext != null && new ListAppServerFactory(context).FindFirst("Type = {0} AND AppServerName = {1} AND Port = {2}", "JobEngine", runtimeContext.Server, runtimeContext.Port) != null)
                };
            }
        }

        /// <summary>
        /// The body of the server's error answer, or the exception's message when there is none.
        /// </summary>
        private static string GetReason(WebException exception)
        {
            if (exception.Response != null)
            {
                using (var reader = new StreamReader(exception.Response.GetResponseStream(), Encoding.UTF8))
                {
                    string body = reader.ReadToEnd().Trim();
                    if (body.Length > 0)
                    {
                        return body;
                    }
                }
            }
            return exception.Message;
        }
    }
}
