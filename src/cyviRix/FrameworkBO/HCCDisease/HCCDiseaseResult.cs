using System.Collections.Generic;

namespace cyviRix.FrameworkBO.HCCDisease
{
    /// <summary>
    /// The outcome of an HCC calculation: one value per category of the model year (0 for a
    /// category that is absent or outranked), plus the total under <see cref="TotalKey"/>.
    /// </summary>
    public class HCCDiseaseResult
    {
        public const string TotalKey = "DiseaseHCCTotal";
        public const string TotalName = "Disease HCC Total";

        public Dictionary<string, ResultValue> ResultValues { get; } = new Dictionary<string, ResultValue>();
        public int Year { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public double DiseaseHCCTotal { get; set; }

        /// <summary>
        /// A category's name, value and the diagnoses that gave it.
        /// </summary>
        public class ResultValue
        {
            public string CategoryName { get; set; }
            public double Value { get; set; }
            public string DxDetail { get; set; }
        }
    }
}
