/*
 * One IMO term: a primary diagnosis plus a sequence of secondary ones, each an ImoDiagnosisDto. A
 * diagnosis carries a description, ICD-10 and ICD-9 code strings, a list of Icd10Rafs decimals, an
 * Icd10HccModelCat string and an optional LexCode. The primary diagnosis and the secondary
 * sequence start null.
 */
using System.Collections.Generic;

namespace AppService.Core.Models.IMO.ImoProblem.Results
{
    public class ImoTermDto
    {
        public ImoDiagnosisDto PrimaryDiagnosis { get; set; }
        public IEnumerable<ImoDiagnosisDto> SecondaryDiagnoses { get; set; }

        public class ImoDiagnosisDto
        {
            public string Description { get; set; }
            public string Icd10Code { get; set; }
            public string Icd9Code { get; set; }
            public List<decimal> Icd10Rafs { get; set; }
            public string Icd10HccModelCat { get; set; }
            public long? LexCode { get; set; }
        }
    }
}
