/*
 * Looks up what telehealth appointment payment needs: the client id from an object context, the
 * current user for a patient, a payment URL for an appointment, the patient's balance and nullable
 * copay, and whether portal payments are enabled.
 */
using AppService.Core.Models.Users;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDralerexTelehealthAppointmentPaymentService
    {
        CurrentUser GetCurrentUser(string clientId, System.Guid patientUid);
        string GetUrl(string clientId, System.Guid appointmentUid);
        string GetClientId(ObjectContext objectContext);
        decimal GetPatientBalance(Prm.BusinessObject.Appointment appointment);
        decimal? GetPatientCopay(Prm.BusinessObject.Appointment appointment);
        bool GetPatientPortalPaymentsEnabled(ObjectContext objectContext);
    }
}
