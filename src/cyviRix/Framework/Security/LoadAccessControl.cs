using System;
using System.Data;
using cyviRix.Framework.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.Framework.Security
{
    /// <summary>
    /// Reads the access control entries that apply to a user.
    /// </summary>
    public class LoadAccessControl
    {
        /// <summary>
        /// The AccessControl rows granted to the user or to a user group the user belongs to,
        /// directly or through nested groups; the user's own rows come first. With login only the
        /// rows of securities checked at login come back, and unless identityVerified the rows of
        /// securities that need a verified identity are left out. The rows are the AccessControl
        /// table of the serializer's PrmDataSet, ready for LoadIntoObjectStore.
        /// </summary>
        public PrmDataSetSerializer LoadAccessControlServer(IDBContext dbContext, Guid userUid, bool login, bool identityVerified)
        {
            var dataSet = new PrmDataSet();
            using (ObjectContext objectContext = dbContext.GetObjectContext("LoadAccessControl", true))
            {
                IEntityObjectList<AccessControl> accessControls = new AccessControlFactory(objectContext).FetchEntityList("LoadAccessControl",
                    "@UserUid", userUid, "@Login", login, "@IdentityVerified", identityVerified);

                DataTable table = objectContext.DataSet.Tables[ObjectContext.EntityMapFactory.GetMap(typeof(AccessControl)).TableName].Clone();
                foreach (AccessControl accessControl in accessControls)
                {
                    table.ImportRow(accessControl.Row);
                }
                dataSet.Tables.Add(table);
            }
            return new PrmDataSetSerializer(dataSet);
        }
    }
}
