/*
 * Calculates disease HCC results from HCC DTO lists, with or without a year, using configuration
 * loaded from an object context. HCCDiseaseResult and DiseaseHCCTotal are properties rather than
 * method results, so they expose state the calculator keeps between calls.
 */
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.HCCDisease;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using AppService.Core.Models.HCCDisease;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IHCCDiseaseCalculator
    {
        void LoadHCCDiseaseConfiguration(ObjectContext objectContext);

        HCCDiseaseResult CalculateDiseaseHCC(List<HCC_Dto> dxList, Int32 year);
        HCCDiseaseResult CalculateDiseaseHCC(List<HCC_Dto> dxList);

        Rule FindRule(String category);

        HCCDiseaseResult HCCDiseaseResult { get; }

        Double DiseaseHCCTotal { get; }
    }
}
