/*
 * Drug record: a Guid and an integer MedId, name, description, class id and name, Ndc, drug type,
 * route, unit ids and names, and strength with units. It also holds the GcnSeqNo, Hicl, Rmid and
 * MnId codes, a FederalDeaClassCode string and RxNorm code and qualifier. ClassId, GcnSeqNo, Hicl
 * and MnId are nullable. MedId and Rmid are plain ints that read 0 when unset. EPrescribeIndicator
 * and AKAIndicator are flags.
 */
using System;

namespace AppService.Core.Models.Surescripts.Medication
{
    public class DrugDto
    {
        public Guid DrugId { get; set; }
        public int MedId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? ClassId { get; set; }
        public string Class { get; set; }
        public string Ndc { get; set; }
        public string DrugTypeDescription { get; set; }
        public bool EPrescribeIndicator { get; set; }
        public bool AKAIndicator { get; set; }
        public string RouteDescription { get; set; }
        public Guid UnitId { get; set; }
        public string UnitName { get; set; }
        public Guid UnitOfMeasureId { get; set; }
        public string Strength { get; set; }
        public string StrengthUnits { get; set; }
        public int? GcnSeqNo { get; set; }
        public int? Hicl { get; set; }
        public int Rmid { get; set; }
        public string FederalDeaClassCode { get; set; }
        public int? MnId { get; set; }
        public string RxNormCode { get; set; }
        public string RxNormQualifier { get; set; }
    }
}
