/*
 * Starts a prescription from a CPP medication for a visit, using consent parameters, a sig writer
 * type and the current user id, and returns the sig writer results.
 */
using System;
using AppService.Core.Models.Medication;
using AppService.Core.Repositories.Medication;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface ICppRxService
    {
        SigwriterResultsDto StartPrescriptionFromCpp(ConsentParameters consentParams, SigWriterType sigType, Guid currentUserId, CppMedication cppMedication, Visit visit);
    }
}
