/*
 * Performs a drug screening from prepared parameters, and lists dosing order information for a
 * drug by dose type, ICD code and age in days using an IDBContext.
 */
using System;
using Neo.Core;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Framework.Interfaces;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDrugScreeningService
    {
        DrugScreeningResults PerformDrugScreening(ObjectContext objectContext, DrugScreeningParameters parameters);
        DosingOrderInformation[] DosingOrderInformationList(IDBContext dbContext, DrugItem drugItem, String doseType, String icd_Code, Int32 ageInDays);
    }
}
