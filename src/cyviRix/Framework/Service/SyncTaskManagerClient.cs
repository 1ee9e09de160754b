using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using cyviRix.Framework.Context;
using Newtonsoft.Json;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// Hands a task to the sync task manager of an application server and waits for its result.
    /// </summary>
    public static class SyncTaskManagerClient
    {
        /// <summary>
        /// Has the server run the public static method methodName of typeName (a full type name) with
        /// its own database, and returns the method's result. A task the server cannot find or run
        /// throws an InvalidOperationException with the server's reason.
        /// </summary>
        public static T StartSyncTaskWithMethod<T>(PRMServerContext server, string typeName, string methodName)
        {
            string url = SyncTaskManager.Url(server.Server, server.Port)
                + "?type=" + Uri.EscapeDataString(typeName)
                + "&method=" + Uri.EscapeDataString(methodName);
            using (var httpClient = new HttpClient())
            {
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(string.Empty)).Result;
                string content = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new InvalidOperationException("The sync task " + typeName + "." + methodName + " failed on "
                        + server.Server + ":" + server.Port + ": " + content);
                }
                return JsonConvert.DeserializeObject<T>(content);
            }
        }

        /// <summary>
        /// Has the server load a content source (named by its assembly-qualified name) with its own
        /// database and returns the XML it saves; the arguments are those of
        /// ContentSourceSyncTask.Run after the name: the fields wanted, the object's uid, the data,
        /// the passthru parameters, the patient's restrictions and, optionally, the RPN options.
        /// </summary>
        public static object StartSyncTask(PRMServerContext server, string contentSourceAQN, params object[] arguments)
        {
            var values = new List<object> { contentSourceAQN };
            values.AddRange(arguments ?? new object[0]);
            string url = SyncTaskManager.Url(server.Server, server.Port)
                + "?type=" + Uri.EscapeDataString(typeof(ContentSourceSyncTask).FullName)
                + "&method=" + Uri.EscapeDataString(nameof(ContentSourceSyncTask.Run));
            using (var httpClient = new HttpClient())
            {
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json")).Result;
                string content = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new InvalidOperationException("The content source " + contentSourceAQN + " failed on "
                        + server.Server + ":" + server.Port + ": " + content);
                }
                return JsonConvert.DeserializeObject<string>(content);
            }
        }
    }
}
