/*
 * Represents one row of the drug search, keyed by DispensableUid, and adds static helpers that
 * work only from text passed in. GetUnit maps a free-text dose form to a medication unit by
 * upper-casing it and testing keywords in a fixed order, with Unit as the fallback.
 * GetUnitOfMeasure returns just that unit's Guid. AKAIndicator and EPrescribeIndicator classify a
 * drug type description, and the second one is built on the first. Several integer columns appear
 * twice, once as int and once as int? over the same column.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A dispensable drug found by the drug search, with its FDB identifiers.
    /// </summary>
    [Entity(PrimaryKey = "DispensableUid")]
    public partial class ViewFindDispensable : EntityObject
    {
        public ViewFindDispensable(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid DispensableUid { get => Get<Guid>(); set => Set(value); }
        public string NDC { get => Get<string>(); set => Set(value); }
        public int MEDID { get => Get<int>(); set => Set(value); }
        public string DrugName { get => Get<string>(); set => Set(value); }
        public string DescDisplay { get => Get<string>(); set => Set(value); }
        public string NameTypeCode { get => Get<string>(); set => Set(value); }
        public string DrugTypeDesc { get => Get<string>(); set => Set(value); }
        public string DoseForm { get => Get<string>(); set => Set(value); }
        public string Route { get => Get<string>(); set => Set(value); }
        public string Strength { get => Get<string>(); set => Set(value); }
        public string StrengthUnits { get => Get<string>(); set => Set(value); }
        public int ClassID { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// This reads the same ClassID column as the int property above, named explicitly because
        /// the property name differs. It is typed int? so an absent value can be read as null, and
        /// the other Null properties below follow the same pattern.
        /// </summary>
        public int? ClassIDNull { get => Get<int?>("ClassID"); set => Set(value, "ClassID"); }
        public string ClassDescription { get => Get<string>(); set => Set(value); }
        public int GCNSeqNo { get => Get<int>(); set => Set(value); }
        public int? GCNSeqNoNull { get => Get<int?>("GCNSeqNo"); set => Set(value, "GCNSeqNo"); }
        public int HICL { get => Get<int>(); set => Set(value); }
        public int? HICLNull { get => Get<int?>("HICL"); set => Set(value, "HICL"); }
        public int RMID { get => Get<int>(); set => Set(value); }
        public int? RMIDNull { get => Get<int?>("RMID"); set => Set(value, "RMID"); }
        public int MNID { get => Get<int>(); set => Set(value); }
        public int? MNIDNull { get => Get<int?>("MNID"); set => Set(value, "MNID"); }
        public string FederalDEAClassCode { get => Get<string>(); set => Set(value); }
        public string RXNORMCode { get => Get<string>(); set => Set(value); }
        public string RXNORMQualifier { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// A medication unit: its list uid and name.
        /// </summary>
        public class UnitDto
        {
            public Guid Uid { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The medication unit a dose form is counted in; unknown forms count in units.
        /// </summary>
        public static UnitDto GetUnit(string doseForm)
        {
            // A null form becomes an empty string so the Contains tests never throw, and an empty
            // form matches no keyword and falls through to Unit. Upper-casing with the invariant
            // culture makes the match case-insensitive, so "Tablet, Film Coated" becomes "TABLET,
            // FILM COATED" and hits this first test.
            string form = (doseForm ?? string.Empty).ToUpperInvariant();
            // The tests run top to bottom and the first match wins, so their order decides forms
            // that hold two keywords. For example, "SPRAY, INHALATION" hits INHAL before SPRAY and
            // becomes Puffs. Each call returns a new UnitDto.
            if (form.Contains("TABLET")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Tablets, Name = "Tablets" };
            if (form.Contains("CAPSULE")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Capsules, Name = "Capsules" };
            if (form.Contains("SUPPOSITOR")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Suppository, Name = "Suppository" };
            if (form.Contains("DROP")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Drops, Name = "Drops" };
            if (form.Contains("INHAL") || form.Contains("AEROSOL")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Puffs, Name = "Puffs" };
            if (form.Contains("SPRAY")) return new UnitDto { Uid = SystemGuid.MedicationUnit_Spray, Name = "Spray" };
            // All five liquid keywords are tested before the topical ones, so "ORAL SUSPENSION"
            // goes to Milliliters.
            if (form.Contains("SOLUTION") || form.Contains("SUSPENSION") || form.Contains("SYRUP") || form.Contains("LIQUID") || form.Contains("ELIXIR"))
                return new UnitDto { Uid = SystemGuid.MedicationUnit_Milliliters, Name = "Milliliters" };
            if (form.Contains("CREAM") || form.Contains("OINTMENT") || form.Contains("GEL") || form.Contains("LOTION"))
                return new UnitDto { Uid = SystemGuid.MedicationUnit_Application, Name = "Application" };
            // This is the result for null, empty or unmatched forms, so "INJECTION" or "PATCH"
            // yields Unit.
            return new UnitDto { Uid = SystemGuid.MedicationUnit_Unit, Name = "Unit" };
        }

        /// <summary>
        /// The unit of measure a quantity of the dose form is written in.
        /// </summary>
        public static Guid GetUnitOfMeasure(string doseForm)
        {
            // This runs the whole GetUnit keyword chain and keeps only the Guid, so both methods
            // agree for the same dose form.
            return GetUnit(doseForm).Uid;
        }

        /// <summary>
        /// True for an "also known as" drug name.
        /// </summary>
        public static bool AKAIndicator(string drugTypeDesc)
        {
            // This is a case-insensitive substring test, so "Brand AKA" and "aka" both match. Null
            // returns false instead of throwing.
            return drugTypeDesc != null && drugTypeDesc.IndexOf("AKA", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True for a drug name that can be e-prescribed: a brand or generic name that is not an
        /// alias.
        /// </summary>
        public static bool EPrescribeIndicator(string drugTypeDesc)
        {
            // Null, empty or whitespace-only text fails first, then any AKA match fails, and any
            // other text returns true. So "Generic" gives true, "Brand AKA" gives false and "  "
            // gives false.
            return !string.IsNullOrWhiteSpace(drugTypeDesc) && !AKAIndicator(drugTypeDesc);
        }
    }

    public class ViewFindDispensableFactory : ObjectFactory<ViewFindDispensable>
    {
        public ViewFindDispensableFactory(ObjectContext context) : base(context) { }
    }
}
