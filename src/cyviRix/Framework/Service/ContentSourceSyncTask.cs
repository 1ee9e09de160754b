using System;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject.DataFormatter;
using Framework.Activation;
using Neo.Core;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// The sync task a client's template interpreter starts on the server: a content source loaded
    /// with the server's database.
    /// </summary>
    public static class ContentSourceSyncTask
    {
        /// <summary>
        /// Loads the content source named by its assembly-qualified name for the object uid and
        /// returns its XML. The patient's restrictions are taken for the call but a load does not use
        /// them (only navigation does).
        /// </summary>
        public static string Run(IDBContext dbContext, string contentSourceAQN, string fieldsDesired, Guid uid, string data,
            string passthruParms, RestrictedPatient restrictedPatient, RPNOptions rpnOptions = null)
        {
            using (ObjectContext context = dbContext.GetObjectContext("SyncTask " + contentSourceAQN, true))
            {
                IContentSource contentSource = TypeResolver.CreateInstance<IContentSource>(contentSourceAQN);
                if (rpnOptions != null)
                {
                    contentSource.RPNOptions = rpnOptions;
                }
                contentSource.Load(context, fieldsDesired, uid, data, passthruParms, null);
                return contentSource.Save();
            }
        }
    }
}
