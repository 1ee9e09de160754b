// Stand-in for SQL Server: stored procedure LoadProviderRPN, a provider with what a printed note shows of them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Procedures
{
    /// <summary>
    /// The Provider row of @uid, then its Person with the person's addresses and phones, its
    /// ProviderSignature and ClaimFormatValue rows, its ListSpecialty and its default ListServiceSite.
    /// </summary>
    [StoredProcedure("LoadProviderRPN", ResultTable = "Provider")]
    internal sealed class LoadProviderRPN : IStoredProcedure
    {
        public object Execute(Database db, IReadOnlyDictionary<string, object> parameters)
        {
            Guid providerUid = UidParameter(parameters, "uid");
            var result = new DataSet();
            List<DataRow> providers = RowsWhere(db, "Provider", "PersonUid", new[] { providerUid });
            if (providers.Count == 0)
            {
                return result;
            }
            Copy(result, db, "Provider", providers);
            List<DataRow> persons = RowsWhere(db, "Person", "PersonUid", new[] { providerUid });
            Copy(result, db, "Person", persons);
            CopyWhere(result, db, "Address", "AddressUid", persons.SelectMany(p => new[] { Uid(p, "Address1Uid"), Uid(p, "Address2Uid") }));
            CopyWhere(result, db, "Phone", "PhoneUid", persons.SelectMany(p => new[] { "Phone1Uid", "Phone2Uid", "Phone3Uid", "Phone4Uid" }.Select(c => Uid(p, c))));
            CopyWhere(result, db, "ProviderSignature", "ProviderUid", new[] { providerUid });
            CopyWhere(result, db, "ClaimFormatValue", "ProviderUid", new[] { providerUid });
            CopyWhere(result, db, "ListSpecialty", "SpecialtyUid", providers.Select(p => Uid(p, "SpecialtyUid")));
            CopyWhere(result, db, "ListServiceSite", "ServiceSiteUid", providers.Select(p => Uid(p, "DefaultServiceSiteUid")));
            return result;
        }
    }
}
