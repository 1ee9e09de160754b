/*
 * Scores HCC disease values for a patient from problem and diagnosis history rows. A named fetch
 * loads the rows into the object context, and they are then filtered in memory by patient and
 * excluded visits. Eligible rows are mapped to HCC_Dto and split into a current-year list and a
 * history list. The calculator scores each list, and the two scores are merged per category into a
 * report. The calculator's configuration is loaded from the context before scoring.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.HCCDisease;
using AppService.Frameworks.Core.Mappers;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Extensions;

namespace cyviRix.FrameworkBO.HCCDisease
{
	public class HCCDiseaseService : IHCCDiseaseService
	{
		private readonly IAutoTypeMapper<PatientProblemDiagnosisHistory, DxDto> _dxMapper;
		private readonly IAutoTypeMapper<PatientProblemDiagnosisHistory, HCC_Dto> _ppdhHccMapper;
		private readonly IAutoTypeMapper<VisitDiagnosis, HCC_Dto> _vdHccMapper;
		private readonly IHCCDiseaseCalculator _hccDiseaseCalculator;

		public HCCDiseaseService(IAutoTypeMapper<PatientProblemDiagnosisHistory, DxDto> dxMapper, IAutoTypeMapper<PatientProblemDiagnosisHistory, HCC_Dto> ppdhHccMapper, IAutoTypeMapper<VisitDiagnosis, HCC_Dto> vdHccMapper, IHCCDiseaseCalculator hccDiseaseCalculator)
		{
			_dxMapper = dxMapper;
			_ppdhHccMapper = ppdhHccMapper;
			_vdHccMapper = vdHccMapper;
			_hccDiseaseCalculator = hccDiseaseCalculator;
		}

		/// <summary>
		/// Counts rows already held in this row's context that share its patient and GroupingUid,
		/// itself included; no fetch runs, and a null list counts as 0.
		/// </summary>
		private int HistoryItemsInGroup(PatientProblemDiagnosisHistory ppdh)
		{
			var fs = new FetchSpecification(typeof (PatientProblemDiagnosisHistory));
			var dq = new DynamicQualifier();
			dq.AppendCondition("PatientUid", DynamicQualifier.ComparisonType.Equals, ppdh.PatientUid);
			dq.AppendCondition("GroupingUid", DynamicQualifier.ComparisonType.Equals, ppdh.GroupingUid);
			fs.Qualifier = dq.Qualifer;

			var historyListByGroupingUid =
				((GeneralObject) ppdh).Context.GetLocalObjects<PatientProblemDiagnosisHistory>(fs);
			if (historyListByGroupingUid != null)
			{
				return historyListByGroupingUid.Count;
			}

			return 0;
		}

		public IEntityObjectList<PatientProblemDiagnosisHistory> LoadPatientProblemDiagnosisHistoryForHCC(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid, DateTime? asOfDate)
		{
			// Loads the patient's rows as of asOfDate into the context; the local query below then
			// reads them back together with any matching rows the context already held.
			objectContext.FetchEntityList("LoadPatientProblemDiagnosisHistoryForHCC", true, new object[]
				{
					"@patientUid", patientUid.ToString(), "@asOfDate", asOfDate, "@version", 1
				});

			var fetchSpecification = new FetchSpecification(typeof (PatientProblemDiagnosisHistory));

			var dq = new DynamicQualifier();
			dq.AppendCondition("PatientUid", DynamicQualifier.ComparisonType.Equals, patientUid);

			// A null or empty exclusion list keeps rows from every visit.
			if (restrictedVisitUids != null
			    && restrictedVisitUids.Count > 0)
			{
				dq.AppendNotInCondition("VisitUid", restrictedVisitUids.ToArray());
			}

			fetchSpecification.Qualifier = dq.Qualifer;

			return objectContext.GetLocalObjects<PatientProblemDiagnosisHistory>(fetchSpecification);
		}

		public double CurrentYearHCCDiseaseTotal(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid)
		{
			// Guid.Empty as visit id keeps DateTime.Now as the as-of date unless a visit with that
			// key resolves.
			var resultReport = HCCResultReport(objectContext, restrictedVisitUids, patientUid, Guid.Empty, DateTime.Now);
			return resultReport.HCCDiseaseTotal.CurrentYear.Value;
		}

		public HCC_Dto GetHCCFromPatientProblemDiagnosisHistory(PatientProblemDiagnosisHistory ppdh)
		{
			HCC_Dto hccDto = null;

			// A DTO is produced only for a row that is not deleted, has both HCC fields set and is
			// neither patient input nor a patient problem; otherwise null.
			if (!ppdh.IsDelete)
			{
				if (ppdh.HccCommunityFactorsNull.HasValue)
				{
					if (ppdh.HccModelCatNull.HasValue && !ppdh.IsPatientInput && !ppdh.IsPatientProblem)
					{
						hccDto = _ppdhHccMapper.Map(ppdh);
					}
				}
			}

			return hccDto;
		}

		public HCC_Dto GetHCCFromVisitDiagnosis(VisitDiagnosis visitDx)
		{
			HCC_Dto hccDto = null;

			// Uses the same gate as history rows, minus the patient-input and patient-problem
			// checks.
			if (!visitDx.IsDelete)
			{
				if (visitDx.HccCommunityFactorsNull.HasValue)
				{
					if (visitDx.HccModelCatNull.HasValue)
					{
						hccDto = _vdHccMapper.Map(visitDx);
					}
				}
			}

			return hccDto;
		}

		public HCCDiseaseReportDto HCCResultReport(ObjectContext objectContext, List<Guid> restrictedVisitUids, Guid patientUid, Guid visitId, DateTime asOfDate)
		{
			var objectContextLoadedVisit = objectContext.GetObject<Visit>(visitId);

			// A resolved visit's date replaces asOfDate for both the fetch and the year split.
			if (objectContextLoadedVisit != null)
			{
				asOfDate = (DateTime) objectContextLoadedVisit.VisitDate;
			}

			var ppdhList = LoadPatientProblemDiagnosisHistoryForHCC(objectContext, restrictedVisitUids, patientUid, asOfDate);
			return HCCResultReport(objectContext, ppdhList, asOfDate);
		}

		public HCCDiseaseReportDto HCCResultReport(ObjectContext objectContext, IEntityObjectList<PatientProblemDiagnosisHistory> ppdhList, DateTime asOfDate)
		{
			_hccDiseaseCalculator.LoadHCCDiseaseConfiguration(objectContext);

			var result = new HCCDiseaseReportDto();
			var hccList = new List<HCC_Dto>();
			var historyHccList = new List<HCC_Dto>();

			foreach (PatientProblemDiagnosisHistory ppdh in ppdhList)
			{
				var hccDto = GetHCCFromPatientProblemDiagnosisHistory(ppdh);
				if (hccDto != null)
				{
					// A row with a visit, an ActiveDate in the as-of year and a last diagnosis
					// date counts for the current year. It also enters history only when it is
					// alone in its group. So such a row in a group of one goes to both lists, one
					// in a group of two goes only to current-year, and a row from an earlier year
					// goes only to history.
					if (ppdh.VisitUid != Guid.Empty
					    && ppdh.ActiveDate.Year == asOfDate.Year
					    && ppdh.LastDiagnosisDate != null)
					{
						hccList.Add(hccDto);

						if (HistoryItemsInGroup(ppdh) == 1)
						{
							historyHccList.Add(hccDto);
						}
					}
					else
					{
						historyHccList.Add(hccDto);
					}
				}
			}

			var activeResult = _hccDiseaseCalculator.CalculateDiseaseHCC(hccList);
			var historyResult = _hccDiseaseCalculator.CalculateDiseaseHCC(historyHccList);

			var resultItemList = new List<HCCResultItemDto>();
			// Report fields stay at their defaults unless both results and their value maps exist.
			if (activeResult != null && historyResult != null &&
			    activeResult.ResultValues != null && historyResult.ResultValues != null)
			{
				// Only categories present in the active result are reported; a history value is
				// attached when the same key exists in the history map.
				foreach (string key1 in activeResult.ResultValues.Keys)
				{
					var resultItem = new HCCResultItemDto
						{
							CategoryName = activeResult.ResultValues[key1].CategoryName,
							CurrentYear = new HCCResultDetailDto
								{
									Value = activeResult.ResultValues[key1].Value,
									DxDetail = activeResult.ResultValues[key1].DxDetail
								}
						};
					foreach (string key2 in historyResult.ResultValues.Keys)
					{
						if (key2 == key1)
						{
							resultItem.ActiveHistory = new HCCResultDetailDto
								{
									Value = historyResult.ResultValues[key1].Value,
									DxDetail = historyResult.ResultValues[key1].DxDetail
								};
							break;
						}
					}

					// The category whose upper-cased name contains the total label becomes
					// HCCDiseaseTotal instead of an item; other categories are listed only when a
					// score is non-zero.
					if (resultItem.CategoryName.ToUpper().Contains("DISEASE HCC TOTAL"))
					{
						result.HCCDiseaseTotal = resultItem;
					}
					else
					{
						if (resultItem.CurrentYear.Value != 0
						    || resultItem.ActiveHistory.Value != 0)
						{
							resultItemList.Add(resultItem);
						}
					}
				}

				result.ReportYear = asOfDate.Year.ToString();
				result.Year = activeResult.Year;
				result.Version = activeResult.Version;
				result.Description = activeResult.Description;
				result.DiseaseResultItem = resultItemList.ToArray();
			}

			return result;
		}

		public double HCCDiseaseValueForDisease(ObjectContext objectContext, Guid patientUid, string icd10)
		{
			_hccDiseaseCalculator.LoadHCCDiseaseConfiguration(objectContext);
			var ppdhList = LoadPatientProblemDiagnosisHistoryForHCC(objectContext, null, patientUid, DateTime.Now);

			// Stays 0 when no eligible row carries the ICD-10 code, so the lookup becomes HCC0; if
			// no rule is found, the result is 0.0.
			var hccCategory = 0;
			foreach (PatientProblemDiagnosisHistory ppdh in ppdhList)
			{
				if (!ppdh.IsDelete
				    && !ppdh.IsPatientInput
					&& !ppdh.IsPatientProblem
					&& ppdh.HccCommunityFactorsNull.HasValue
				    && ppdh.HccModelCatNull.HasValue
				    && ppdh.Code10 == icd10)
				{
					hccCategory = ppdh.HccModelCat;
					break;
				}
			}

			var rule = _hccDiseaseCalculator.FindRule("HCC" + hccCategory);
			if (rule == null)
			{
				return 0.0;
			}

			var ppdhFilteredList = new List<HCC_Dto>();
			// Rows here are mapped with the same filters used for the category lookup above.
			foreach (PatientProblemDiagnosisHistory ppdh in ppdhList)
			{
				var hccDto = GetHCCFromPatientProblemDiagnosisHistory(ppdh);
				// Keeps only rows whose category appears in the rule's method; those rows alone
				// are scored, and the calculator's total is returned.
				if (hccDto != null && rule.method.Contains(hccDto.Category))
				{
					ppdhFilteredList.Add(hccDto);
				}
			}

			var result = _hccDiseaseCalculator.CalculateDiseaseHCC(ppdhFilteredList);
			return result.DiseaseHCCTotal;
		}
	}
}
