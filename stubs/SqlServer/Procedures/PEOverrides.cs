// Stand-in for SQL Server: reading the clinic-center and provider overrides of a physical-exam level (shared by dbo.GetHideFlag and dbo.GetPEDefaultFlag).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// An override column of ViewFindPEDescription holds
    /// &lt;Overrides&gt;&lt;Override Uid="clinic center or provider uid" Hide="1" DefaultFlag="0"/&gt;&lt;/Overrides&gt;,
    /// each attribute optional. The functions take the clinic center and the provider, then the clinic
    /// centers' and the providers' override columns; the provider's entry wins over the clinic center's.
    /// </summary>
    internal static class PEOverrides
    {
        /// <summary>The flag (attribute) set for the provider, else for the clinic center; null when neither sets it.</summary>
        public static bool? Flag(IReadOnlyDictionary<string, object> parameters, string clinicCenterUid, string providerUid,
            string clinicCenterOverride, string providerOverride, string attribute)
        {
            return Entry(parameters, providerOverride, providerUid, attribute)
                ?? Entry(parameters, clinicCenterOverride, clinicCenterUid, attribute);
        }

        private static bool? Entry(IReadOnlyDictionary<string, object> parameters, string overrideParameter, string uidParameter, string attribute)
        {
            Guid uid = ProcedureRows.UidParameter(parameters, uidParameter);
            if (uid == Guid.Empty || !parameters.TryGetValue(overrideParameter, out object value) || !(value is string xml) || xml.Trim().Length == 0)
            {
                return null;
            }
            XAttribute flag = XElement.Parse(xml).Elements("Override")
                .Where(e => Guid.TryParse((string)e.Attribute("Uid"), out Guid entryUid) && entryUid == uid)
                .Select(e => e.Attribute(attribute))
                .FirstOrDefault(a => a != null);
            return flag != null && SqlValue.Parse(flag.Value, typeof(bool)) is bool set ? set : (bool?)null;
        }
    }
}
