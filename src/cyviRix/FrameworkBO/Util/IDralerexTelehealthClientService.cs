/*
 * Declares the telehealth client contract: builders that turn an appointment into message text,
 * send methods that report a CommandResult, phone helpers, and settings for licence, API key,
 * server URL and client id. Every method takes the caller's ObjectContext except the three phone
 * helpers. Email sends return NotificationStatus, the status type NotificationSendingService also
 * returns, while SMS sends return a plain CommandResult.
 */
using System;
using AppService.Frameworks.Validation;
using cyviRix.FrameworkBO.Services.Notifications.Models;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The telehealth client of a practice: patient email and SMS about video appointments, the
    /// practice's registration with the telehealth server, appointment sync and activity polling.
    /// </summary>
    public interface IDralerexTelehealthClientService
    {
        string GenerateInitialEmailContent(ObjectContext oc, Appointment appt);

        string GenerateInitialSMSContent(ObjectContext oc, Appointment appt);

        string GenerateJoinRoomEmailContent(ObjectContext oc, Appointment appt);

        string GenerateJoinRoomSMSContent(ObjectContext oc, Appointment appt);

        string GenerateInitialEmailSubject(ObjectContext oc, Appointment appt);

        string GenerateJoinRoomEmailSubject(ObjectContext oc, Appointment appt);

        /// <summary>
        /// The send methods take the appointment by uid, whereas the Generate methods above take
        /// the loaded Appointment.
        /// </summary>
        CommandResult<NotificationStatus> SendInitialEmail(ObjectContext objectContext, Guid apptUid);

        CommandResult SendInitialSMS(ObjectContext objectContext, Guid apptUid);

        CommandResult<NotificationStatus> SendJoinRoomEmail(ObjectContext objectContext, Guid apptUid);

        CommandResult SendJoinRoomSMS(ObjectContext objectContext, Guid apptUid);

        /// <summary>
        /// Unlike SendSMS, which takes a phone number, SendEmail names its recipient by patient
        /// uid.
        /// </summary>
        CommandResult<NotificationStatus> SendEmail(ObjectContext objectContext, Guid patientUid, string subject, string content);

        CommandResult SendSMS(ObjectContext objectContext, string toPhoneNumber, string content);

        string GetPatientToPhoneNumber(Patient patient);

        string FormatTwilioPhoneNumber(Phone phoneNumber);

        string FormatTwilioPhoneNumber(string phoneNumber);

        bool IsTelehealthLicensed(ObjectContext oc);

        bool RefreshClientRegistration(ObjectContext objectContext);

        void SaveTelehealthApiKey(ObjectContext oc, string apiKey);

        string GetTelehealthApiKey(ObjectContext oc);

        CommandResult<string> SendTelehealthAppointment(ObjectContext objectContext, Guid AppointmentUid);

        /// <summary>
        /// lastAnchor is the Anchor of the previous poll's ActivityDto.
        /// </summary>
        CommandResult<ActivityDto> PollForActivityUpdates(ObjectContext objectContext, long lastAnchor);

        string GetTelehealthServerUrl(ObjectContext objectContext);

        string GetSalesforceClientId(ObjectContext objectContext);
    }
}
