// Stand-in for SQL Server: the scalar function dbo.GetPEDefaultFlag (a physical-exam finding's default flag for a clinic center and provider).
using System.Collections.Generic;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// dbo.GetPEDefaultFlag(@defaultFlag, @clinicCenterUid, @providerUid, @clinicCenterOverride, @providerOverride),
    /// the arguments given as parameters "0".."4": the DefaultFlag of the provider's override, else of the
    /// clinic center's, else @defaultFlag (0 when null).
    /// </summary>
    [StoredProcedure("GetPEDefaultFlag")]
    internal sealed class GetPEDefaultFlag : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            bool? overridden = PEOverrides.Flag(parameters, "1", "2", "3", "4", "DefaultFlag");
            if (overridden.HasValue)
            {
                return overridden.Value;
            }
            parameters.TryGetValue("0", out object defaultFlag);
            return SqlValue.ChangeType(defaultFlag, typeof(bool)) is bool flag && flag;
        }
    }
}
