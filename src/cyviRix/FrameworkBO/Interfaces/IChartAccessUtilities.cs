/*
 * Declares the chart access contracts. IChartAccessUtilities answers whether patients, visits,
 * medications, observation orders, procedures, RPN results and diagnoses are restricted or
 * private, and reports counts of them. IChartAccessUtility adds Load methods for one patient or a
 * list of patients. Those Load methods return nothing, so any effect they have can only show
 * through the query and count members. Most checks take a patient uid, but IsRestrictedVisitUid
 * and the parameterless count properties do not.
 */
using Neo.Core;
using cyviRix.FrameworkBO.Util.ChartAccess;
using System;
using System.Collections.Generic;


namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IChartAccessUtilities
    {
        List<Guid> GetCopyRestrictedVisitUids { get; }

        int NumberOfRestrictedPatients { get; }
        
        int NumberOfRestrictedPatientsAndVisits { get; }
        
        int NumberOfRestrictedVisits { get; }

        /// <summary>
        /// This is the only member of these interfaces that takes a user uid or an ObjectContext.
        /// </summary>
        bool DoesUserHaveAccessToVisit(Guid userUid, Guid visitUid, ObjectContext oc);

        List<Guid> GetCopyOfRestrictedRelVisitMedicationUids(Guid patientUid);
        
        RestrictedPatient GetRestrictedPatient(Guid patientUid);

        bool IsRestrictedDiagnosis(Guid patientUid, string code9, string code10);

        bool IsRestrictedObservationOrderUid(Guid patientUid, Guid observationOrderUid);
        
        bool IsRestrictedPatientUid(Guid patientUid);

        bool IsRestrictedProcedureUid(Guid patientUid, Guid listProcedureUid);
        
        bool IsRestrictedRelVisitMedicationUid(Guid patientUid, Guid visitMedicationUid);
        
        bool IsRestrictedRPNResultUid(Guid patientUid, Guid rpnResultUid);
        
        bool IsRestrictedVisitUid(Guid visitUid);

        bool IsPrivateRelVisitMedicationUid(Guid patientUid, Guid visitMedicationUid);
        
        bool IsPrivateVisitUid(Guid patientUid, Guid visitUid);

        int NumberOfPrivateVisits(Guid patientUid);

        int NumberOfRestrictedObservationOrders(Guid patientUid);

        int NumberOfRestrictedRelVisitMedications(Guid patientUid);
    }

    public interface IChartAccessUtility: IChartAccessUtilities
    {
        void LoadOnlyRestrictedObservationOrderUids(Guid patientUid);

        void LoadOnlyRestrictedPatientAndVisitUids(Guid patientUid);

        void LoadOnlyRestrictedPatientAndVisitUids(List<Guid> patientUids);

        void LoadRestrictedUidLists(Guid patientUid);
        
        void LoadRestrictedUidLists(List<Guid> patientUids);
    }
}
