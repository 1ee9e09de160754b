/*
 * Scores diagnoses against the HCC model categories that LoadHCCDiseaseConfiguration reads into
 * _configuration. Before any load, every calculation picks a year with no categories and returns a
 * result holding only a total of 0. A calculation picks a model year and keeps the categories some
 * diagnosis names. It drops any that are outranked in their hierarchy and sums the rest. Each
 * calculation replaces HCCDiseaseResult, which DiseaseHCCTotal reads, so the instance holds the
 * last result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppService.Core.Models.HCCDisease;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.HCCDisease
{
    /// <summary>
    /// Scores HCC categories with the model years held in ListHCCModelCategory: each category
    /// present counts its value unless a higher ranked category of its hierarchy is present too.
    /// </summary>
    public class HCCDiseaseCalculator : IHCCDiseaseCalculator
    {
        /// <summary>
        /// Starts empty so the year fallbacks still give a result before loading; each load
        /// replaces it whole.
        /// </summary>
        private List<ModelCategory> _configuration = new List<ModelCategory>();

        public HCCDiseaseResult HCCDiseaseResult { get; private set; }

        public double DiseaseHCCTotal => HCCDiseaseResult == null ? 0.0 : HCCDiseaseResult.DiseaseHCCTotal;

        /// <summary>
        /// Reads the active categories of every model year.
        /// </summary>
        public void LoadHCCDiseaseConfiguration(ObjectContext objectContext)
        {
            // A row with no RuleName becomes a one-member hierarchy named after its trimmed
            // category, so it is never outranked; inactive rows and rows without a category are
            // dropped.
            _configuration = new ListHCCModelCategoryFactory(objectContext)
                .FindAllObjects()
                .Where(c => !c.Inactive && !string.IsNullOrEmpty(c.Category))
                .Select(c => new ModelCategory
                {
                    Year = c.ModelYear,
                    Version = c.Version,
                    Description = c.Description,
                    Category = c.Category.Trim(),
                    CategoryName = c.CategoryName,
                    Value = (double)c.Value,
                    RuleName = string.IsNullOrEmpty(c.RuleName) ? c.Category.Trim() : c.RuleName,
                    RuleRank = c.RuleRank
                })
                .ToList();
        }

        /// <summary>
        /// Uses the latest model year not after the given year (the earliest year when all are
        /// later).
        /// </summary>
        public HCCDiseaseResult CalculateDiseaseHCC(List<HCC_Dto> dxList, int year)
        {
            // This is the latest loaded year not after the given one. With none, it is the
            // earliest loaded year, and with nothing loaded, the given year. Example: loaded years
            // 2020, 2022 and 2024 give 2022 for 2023 and 2020 for 2019.
            int modelYear = _configuration.Where(c => c.Year <= year).Select(c => c.Year).DefaultIfEmpty(
                _configuration.Select(c => c.Year).DefaultIfEmpty(year).Min()).Max();
            // A null list counts as no diagnoses.
            return Calculate(dxList ?? new List<HCC_Dto>(), modelYear);
        }

        /// <summary>
        /// Uses the latest model year loaded.
        /// </summary>
        public HCCDiseaseResult CalculateDiseaseHCC(List<HCC_Dto> dxList)
        {
            return CalculateDiseaseHCC(dxList, _configuration.Select(c => c.Year).DefaultIfEmpty(DateTime.Today.Year).Max());
        }

        /// <summary>
        /// The hierarchy of the category in the latest model year; null when the model has no such
        /// category.
        /// </summary>
        public Rule FindRule(string category)
        {
            // With nothing loaded the year is 0, the model is empty and the result is null.
            List<ModelCategory> model = Model(_configuration.Select(c => c.Year).DefaultIfEmpty(0).Max());
            ModelCategory found = model.FirstOrDefault(c => string.Equals(c.Category, category, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                return null;
            }

            // The members are matched by exact RuleName and sorted by ascending RuleRank, so the
            // first entry outranks the rest.
            return new Rule
            {
                Name = found.RuleName,
                method = model.Where(c => c.RuleName == found.RuleName).OrderBy(c => c.RuleRank).Select(c => c.Category).ToList()
            };
        }

        private HCCDiseaseResult Calculate(List<HCC_Dto> dxList, int modelYear)
        {
            List<ModelCategory> model = Model(modelYear);
            var result = new HCCDiseaseResult { Year = modelYear };
            if (model.Count > 0)
            {
                result.Version = model[0].Version;
                result.Description = model[0].Description;
            }

            // A category is present when any non-null diagnosis names it, ignoring case.
            var present = model.Where(c => dxList.Any(dx => IsCategory(dx, c))).ToList();
            // A lower RuleRank outranks. Example: with HCC17 at rank 1 and HCC18 at rank 2 in one
            // rule and both present, only HCC17 counts. Present categories of equal rank all
            // count.
            var counted = present.Where(c => !present.Any(other => other.RuleName == c.RuleName && other.RuleRank < c.RuleRank)).ToList();

            double total = 0.0;
            // Every category of the model gets an entry, 0 when it is absent or outranked;
            // DxDetail still lists the diagnoses of an outranked category.
            foreach (ModelCategory category in model)
            {
                bool counts = counted.Contains(category);
                total += counts ? category.Value : 0.0;
                result.ResultValues[category.Category] = new HCCDiseaseResult.ResultValue
                {
                    CategoryName = category.CategoryName ?? category.Category,
                    Value = counts ? category.Value : 0.0,
                    DxDetail = string.Join("; ", dxList.Where(dx => IsCategory(dx, category))
                        .Select(dx => string.IsNullOrEmpty(dx.Description) ? dx.Code10 : dx.Code10 + " " + dx.Description)
                        .Distinct())
                };
            }

            // Rounded to 3 decimals after summing, so the stored total and the total entry agree.
            total = Math.Round(total, 3);
            result.DiseaseHCCTotal = total;
            result.ResultValues[HCCDiseaseResult.TotalKey] = new HCCDiseaseResult.ResultValue
            {
                CategoryName = HCCDiseaseResult.TotalName,
                Value = total,
                DxDetail = string.Join(", ", counted.Select(c => c.Category))
            };

            HCCDiseaseResult = result;
            return result;
        }

        private List<ModelCategory> Model(int year)
        {
            // Sorted by the number in the category, then by its text, so HCC2 comes before HCC10;
            // model[0] supplies the result's Version and Description.
            return _configuration.Where(c => c.Year == year).OrderBy(c => CategoryNumber(c.Category)).ThenBy(c => c.Category).ToList();
        }

        private static bool IsCategory(HCC_Dto dx, ModelCategory category)
        {
            return dx != null && string.Equals(dx.Category, category.Category, StringComparison.OrdinalIgnoreCase);
        }

        private static int CategoryNumber(string category)
        {
            // All digits are joined, so "A1B2" gives 12; a category with no digits, or more than
            // an int holds, sorts last as int.MaxValue.
            string digits = new string(category.Where(char.IsDigit).ToArray());
            return int.TryParse(digits, out int number) ? number : int.MaxValue;
        }

        private sealed class ModelCategory
        {
            public int Year { get; set; }
            public string Version { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            public string CategoryName { get; set; }
            public double Value { get; set; }
            public string RuleName { get; set; }
            public int RuleRank { get; set; }
        }
    }
}
