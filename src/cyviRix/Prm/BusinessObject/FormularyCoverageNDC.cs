/*
 * Holds one formulary coverage rule for a medication (medid) under a formulary coverage
 * organization. The rule carries age and quantity limits, a step entry, a text message and a
 * resource link. Ages and quantities are kept as strings, each with its own qualifier column, and
 * are not parsed here. Columns that may be empty have a second property ending in Null, which
 * reads and writes the same column as a nullable type.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class FormularyCoverageNDC : EntityObject
    {
        public FormularyCoverageNDC(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FormularyCoverageNDCUid { get => Get<Guid>(); set => Set(value); }
        public Guid FormularyCoverageOrgUid { get => Get<Guid>(); set => Set(value); }
        public int medid { get => Get<int>(); set => Set(value); }
        public string CoverageListType { get => Get<string>(); set => Set(value); }
        public string AgeMin { get => Get<string>(); set => Set(value); }
        public string AgeMinQualifier { get => Get<string>(); set => Set(value); }
        public string AgeMax { get => Get<string>(); set => Set(value); }
        public string AgeMaxQualifier { get => Get<string>(); set => Set(value); }
        public string QuantityMax { get => Get<string>(); set => Set(value); }
        public string QuantityMaxQualifier { get => Get<string>(); set => Set(value); }
        public string QuantityTimePeriod { get => Get<string>(); set => Set(value); }
        public string QuantityUnits { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// QuantityStartDate and QuantityEndDate bound the period of the quantity limit. Use the
        /// Null twin below each one to see a missing date as null.
        /// </summary>
        public DateTime QuantityStartDate { get => Get<DateTime>(); set => Set(value); }
        public DateTime? QuantityStartDateNull { get => Get<DateTime?>("QuantityStartDate"); set => Set(value, "QuantityStartDate"); }
        public DateTime QuantityEndDate { get => Get<DateTime>(); set => Set(value); }
        public DateTime? QuantityEndDateNull { get => Get<DateTime?>("QuantityEndDate"); set => Set(value, "QuantityEndDate"); }
        public int StepOrder { get => Get<int>(); set => Set(value); }
        public int StepNumberOfDrugsToTry { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Reads and writes the same StepNumberOfDrugsToTry column as the int property above, but
        /// as int?, so an empty column can be handled as null.
        /// </summary>
        public int? StepNumberOfDrugsToTryNull { get => Get<int?>("StepNumberOfDrugsToTry"); set => Set(value, "StepNumberOfDrugsToTry"); }
        public string StepNDC { get => Get<string>(); set => Set(value); }
        public string StepDiagnosisQualifier { get => Get<string>(); set => Set(value); }
        public string StepDiagnosisCode { get => Get<string>(); set => Set(value); }
        public string StepClassID { get => Get<string>(); set => Set(value); }
        public string StepSubClassID { get => Get<string>(); set => Set(value); }
        public string TextMessageType { get => Get<string>(); set => Set(value); }
        public string TextMessageLong { get => Get<string>(); set => Set(value); }
        public string TextMessageShort { get => Get<string>(); set => Set(value); }
        public string URL { get => Get<string>(); set => Set(value); }
        public string ResourceLinkType { get => Get<string>(); set => Set(value); }
    }

    public class FormularyCoverageNDCFactory : ObjectFactory<FormularyCoverageNDC>
    {
        public FormularyCoverageNDCFactory(ObjectContext context) : base(context) { }
    }
}
