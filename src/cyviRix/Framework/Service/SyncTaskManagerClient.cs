using System;
using System.Net.Http;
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
    }
}
