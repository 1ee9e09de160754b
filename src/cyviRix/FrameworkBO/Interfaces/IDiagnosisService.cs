using System;
using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDiagnosisService
    {
        /// <summary>
        /// Three conversions to DxDto, one for each diagnosis source: the general interface, a
        /// record diagnosis and a visit diagnosis.
        /// </summary>
        DxDto ConvertFromDiagnosisToDto(IDiagnosis diagnosis);
        DxDto ConvertToDto(CppDiagnosis cppDiagnosis);
        DxDto ConvertToDto(VisitDiagnosis visitDiagnosis);

        /// <summary>
        /// Returns life long diagnoses. Life long diagnoses are diagnoses that were
        /// not recorded in a chart and the diagnosis is still active. The order from here
        /// is from the oldest to newest. Dates are determined from patient's dob and visit date.
        /// </summary>
        IEnumerable<DxDto> GetLifeLongDiagnoses(Patient patient, DateTime visitDate);

        /// <summary>
        /// Returns whether any of the diagnoses are terminated. Pass only diagnoses of the
        /// same type.
        /// </summary>
        bool IsDiagnosisTerminated(ObjectContext context, IDiagnosis diagnosis);
    }
}
