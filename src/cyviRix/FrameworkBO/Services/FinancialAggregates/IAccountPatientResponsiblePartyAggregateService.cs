/*
 * Declares lookup of an aggregate DTO for one account, keyed by the account Guid and read through
 * a Neo ObjectContext. The second overload also takes a createNewContext flag.
 */
using cyviRix.FrameworkBO.Services.FinancialAggregates.Interfaces;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Services.FinancialAggregates
{
    public interface IAccountPatientResponsiblePartyAggregateService
    {
        AccountPatientResponsiblePartyAggregateDto GetAccountPatientResponsiblePartyAggregate(ObjectContext objectContext, Guid accountUid);
        AccountPatientResponsiblePartyAggregateDto GetAccountPatientResponsiblePartyAggregate(ObjectContext objectContext, Guid accountUid, bool createNewContext);      
    }
}
