using FrameworkBO.WebServices;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The practice's registration: what the database holds about it, and the settings a
    /// hosted service needs for one registered database.
    /// </summary>
    public interface IRegistrationSvc
    {
        /// <summary>
        /// The registration stored in the database of objectContext (customer number, test
        /// licence flag, licence XML); null when the database holds no registration.
        /// </summary>
        RegistrationInfo GetRegistrationInfo(ObjectContext objectContext);

        /// <summary>
        /// The registration of dbContext's database with its server and database names, and
        /// whether this app server runs its job engine (always so when overrideJobEngine is set).
        /// </summary>
        RegistrationInfoDto GetRegistrationSettings(IDBContext dbContext, bool overrideJobEngine);
    }
}
