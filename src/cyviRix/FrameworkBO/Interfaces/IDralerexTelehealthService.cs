/*
 * Declares the telehealth appointment service and the lower-level transmission interface it works
 * with. IDralerexTelehealthService sends appointment, cancellation and participant updates. It
 * sends patient and participant emails and SMS for invites, updates, cancellations, uninvitations,
 * free-text messages and join-room prompts. It also polls for activity, reads and updates consent
 * and cancellation wording, and builds message content. SetTransmissionService supplies the
 * IDralerexTelehealthServiceTransmission instance. That interface's SendEmail and SendSMS take
 * already-built text, while the service interface holds the Generate methods that build such text.
 */
using AppService.Core.Models.PatientConnect;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.Services.Notifications.Models;
using cyviRix.FrameworkBO.Util;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace cyviRix.FrameworkBO.Interfaces
{
    [WcfDependencyInjection]
    public interface IDralerexTelehealthService
    {
        /// <summary>
        /// Returns a CommandResult carrying a string, whereas SendTelehealthAppointmentCancel
        /// returns one with no payload.
        /// </summary>
        CommandResult<string> SendTelehealthAppointment(ObjectContext objectContext, System.Guid sppointmentUid);

        CommandResult SendTelehealthAppointmentCancel(ObjectContext objectContext, System.Guid sppointmentUid);

        /// <summary>
        /// The participant send and its uninvited counterpart are keyed by the telehealth
        /// participant uid, not by an appointment uid, and both return a string result.
        /// </summary>
        CommandResult<string> SendTelehealthAppointmentParticipant(ObjectContext objectContext, System.Guid appointmentTelehealthParticipantUid);

        CommandResult<string> SendTelehealthAppointmentParticipantUninvited(ObjectContext objectContext, System.Guid appointmentTelehealthParticipantUid);

        /// <summary>
        /// Returns a plain bool rather than a CommandResult, so no error details travel with a
        /// failure; the transmission interface declares a method with the same name and shape.
        /// </summary>
        bool RefreshClientRegistration(ObjectContext oc);

        /// <summary>
        /// Every email method here returns CommandResult&lt;NotificationStatus&gt;, while every SMS
        /// counterpart returns a plain CommandResult with no status payload.
        /// </summary>
        CommandResult<NotificationStatus> SendInitialPatientEmail(ObjectContext objectContext, Guid apptUid);

        CommandResult<NotificationStatus> SendApptUpdatePatientEmail(ObjectContext objectContext, Guid apptUid);

        CommandResult<NotificationStatus> SendCancelPatientEmail(ObjectContext objectContext, Guid apptUid);

        CommandResult SendApptUpdatePatientSMS(ObjectContext objectContext, Guid apptUid);

        CommandResult SendCancelPatientSMS(ObjectContext objectContext, Guid apptUid);
        
        /// <summary>
        /// The message text is supplied by the caller; patient variants are keyed by appointment
        /// uid and participant variants by participant uid.
        /// </summary>
        CommandResult<NotificationStatus> SendPatientMessageEmail(ObjectContext objectContext, Guid apptUid, string messageContent);

        CommandResult<NotificationStatus> SendParticipantMessageEmail(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid, string messageContent);

        CommandResult<NotificationStatus> SendInitialParticipantEmail(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult<NotificationStatus> SendUpdatedParticipantEmail(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult<NotificationStatus> SendUninvitedParticipantEmail(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult SendInitialPatientSMS(ObjectContext objectContext, Guid apptUid);
        
        CommandResult SendPatientMessageSMS(ObjectContext objectContext, Guid apptUid, string messageContent);

        CommandResult SendParticipantMessageSMS(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid, string messageContent);

        CommandResult SendInitialParticipantSMS(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult SendUpdatedParticipantSMS(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult SendUninvitedParticipantSMS(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        CommandResult<NotificationStatus> SendJoinRoomPatientEmail(ObjectContext objectContext, Guid apptUid);
        
        CommandResult<NotificationStatus> SendJoinRoomParticipantEmail(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);
        
        CommandResult SendJoinRoomPatientSMS(ObjectContext objectContext, Guid apptUid);

        CommandResult SendJoinRoomParticipantSMS(ObjectContext objectContext, Guid appointmentTelehealthParticipantUid);

        /// <summary>
        /// Polling is driven by a 64-bit lastAnchor value that the caller supplies on each call.
        /// </summary>
        CommandResult<ActivityDto> PollForActivityUpdates(ObjectContext objectContext, Int64 lastAnchor);

        CommandResult<PatientConnectConfigurationConsentDto> GetConfiguredConsentLanguage(ObjectContext objectContext);

        /// <summary>
        /// The update methods take the current user along with the DTO, while the matching get
        /// methods need only the object context.
        /// </summary>
        CommandResult<PatientConnectConfigurationConsentDto> UpdateConfiguredConsentLanguage(
                ObjectContext objectContext,
                PatientConnectConfigurationConsentDto configConsentDto,
                CurrentUserDto currentUser
        );

        CommandResult<PatientConnectConfigurationCancellationDto> GetConfiguredCancellationLanguage(ObjectContext objectContext);

        CommandResult<PatientConnectConfigurationCancellationDto> UpdateConfiguredCancellationLanguage(
                ObjectContext objectContext,
                PatientConnectConfigurationCancellationDto configCancellationDto,
                CurrentUserDto currentUser
        );

        /// <summary>
        /// Content builders take the loaded Appointment entity rather than its uid and return a
        /// string; the message variants also take caller-supplied text.
        /// </summary>
        String GenerateInitialPatientEmailContent(ObjectContext oc, Appointment appt);

        String GenerateMessageEmailContent(ObjectContext oc, Appointment appt, string messageContent);

        String GenerateMessageParticipantEmailContent(ObjectContext oc, Appointment appt, string messageContent);

        String GeneratePatientJoinRoomEmailContent(ObjectContext oc, Appointment appt);

        String GenerateInitialPatientSMSContent(ObjectContext oc, Appointment appt);

        String GenerateMessageSMSContent(ObjectContext oc, Appointment appt, string messageContent);

        String GenerateMessageParticipantSMSContent(ObjectContext oc, Appointment appt, string messageContent);

        String GenerateJoinRoomPatientSMSContent(ObjectContext oc, Appointment appt);

        /// <summary>
        /// Resolves a phone number for a person, the kind of value SendSMS in the transmission
        /// interface takes as toPhoneNumber.
        /// </summary>
        String GetPersonToPhoneNumber(Person person);

        /// <summary>
        /// Sets the IDralerexTelehealthServiceTransmission instance; because the setter is on the
        /// interface, callers holding only the interface can replace it.
        /// </summary>
        void SetTransmissionService(IDralerexTelehealthServiceTransmission transmissionService);
    }

    /// <summary>
    /// Low-level transport that performs the actual email, SMS and appointment calls for
    /// IDralerexTelehealthService.
    /// </summary>
    [WcfDependencyInjection]
    public interface IDralerexTelehealthServiceTransmission
    {
        /// <summary>
        /// Addressed by person uid, and the only member of this interface that takes no
        /// ObjectContext.
        /// </summary>
        CommandResult<NotificationStatus> SendEmail(Guid personUid, string subject, string content);

        CommandResult<string> SendTelehealthAppointment(ObjectContext objectContext, System.Guid appointmentUid);

        CommandResult SendTelehealthAppointmentCancel(ObjectContext objectContext, System.Guid appointmentUid);

        /// <summary>
        /// Takes a finished phone number and text rather than a uid, so resolving the recipient is
        /// left to the caller, for example through GetPersonToPhoneNumber.
        /// </summary>
        CommandResult SendSMS(ObjectContext objectContext, string toPhoneNumber, string content);

        CommandResult<string> SendTelehealthAppointmentParticipant(ObjectContext objectContext, System.Guid appointmentTelehealthParticipantUid);

        CommandResult<string> SendTelehealthAppointmentParticipantUninvited(ObjectContext objectContext, System.Guid appointmentTelehealthParticipantUid);

        bool RefreshClientRegistration(ObjectContext objectContext);

        /// <summary>
        /// Collects usage records for the listed category names; only the transmission interface
        /// exposes this.
        /// </summary>
        CommandResult<UsageResourceRecordsDto> CollectUsage(ObjectContext objectContext, List<string> categories);
    }

    
}
