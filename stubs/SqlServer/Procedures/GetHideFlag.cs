// Stand-in for SQL Server: the scalar function dbo.GetHideFlag (whether a clinic center's or provider's override hides a physical-exam level).
using System.Collections.Generic;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// dbo.GetHideFlag(@type, @clinicCenterUid, @providerUid, @clinicCenterOverride, @providerOverride), the
    /// arguments given as parameters "0".."4": the Hide of the provider's override, else of the clinic
    /// center's, else 0. @type ('pe' for the finding description, NULL for the system and symptom levels)
    /// changes nothing here: each override column already holds the entries of its own level.
    /// </summary>
    [StoredProcedure("GetHideFlag")]
    internal sealed class GetHideFlag : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            return PEOverrides.Flag(parameters, "1", "2", "3", "4", "Hide") ?? false;
        }
    }
}
