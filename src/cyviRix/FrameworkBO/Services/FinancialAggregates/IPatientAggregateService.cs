/*
 * Declares lookup of a patient aggregate DTO by patient Guid through an ObjectContext, with an
 * overload that adds a createNewContext flag.
 */
using cyviRix.FrameworkBO.Services.FinancialAggregates.Interfaces;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Services.FinancialAggregates
{
    public interface IPatientAggregateService
    {
        PatientAggregateDto GetPatientAggregate(ObjectContext objectContext, Guid patientUid);
        PatientAggregateDto GetPatientAggregate(ObjectContext objectContext, Guid patientUid, bool createNewContext);      
    }
}
