using System;
using System.Collections.Generic;
using AppService.Core.Models.FND.ActivitySinceLastVisit;
using AppService.Frameworks.Validation;
using Neo.Core;


namespace cyviRix.FrameworkBO.Interfaces.FND
{
    /// <summary>
    /// Interface defining an activity since last visit service
    /// </summary>
    public interface IActivitySinceLastVisitService
    {
        /// <summary>
        /// Get the list of visits for a patient
        /// </summary>
        /// <param name="context"></param>
        /// <param name="patientId"></param>
        /// <param name="configDto"></param>
        /// <returns></returns>
        IEnumerable<AslvVisitDto> GetVisits(ObjectContext context, Guid patientId, ActivitySinceLastVisitConfigDto configDto);
        /// <summary>
        /// Get the list of medications since a date
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="sinceDate"></param>
        /// <returns></returns>
        IEnumerable<PrescriptionDto> GetMedicationsSince(ObjectContext objectContext, Guid patientId, DateTime sinceDate);
        /// <summary>
        /// Get the list of lab orders since a date
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="sinceDate"></param>
        /// <returns></returns>
        IEnumerable<AslvLabDto> GetLabOrdersSince(ObjectContext objectContext, Guid patientId, DateTime sinceDate);
        /// <summary>
        /// Get teh list of events since a date
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="sinceDate"></param>
        /// <returns></returns>
        IEnumerable<AslvEvent> GetEventsSince(ObjectContext objectContext, Guid patientId, DateTime sinceDate);
        /// <summary>
        /// Get the a list of messages since a date 
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="sinceDate"></param>
        /// <param name="messageTypes"></param>
        /// <returns></returns>
        IEnumerable<AslvMessageDto> GetMessagesSince(ObjectContext objectContext, Guid patientId, DateTime sinceDate, IEnumerable<Guid> messageTypes);
        /// <summary>
        /// Get the list of patient documents since last visit
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="visitDate"></param>
        /// <param name="configDto"></param>
        /// <returns></returns>
        IEnumerable<PatientDocumentDto> GetPatientDocumentsSinceLastVisit(ObjectContext objectContext, Guid patientId, DateTime visitDate, ActivitySinceLastVisitConfigDto configDto);
        /// <summary>
        /// Get a notification of a document that has come in since the last visit
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="visitDate"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        IEnumerable<PatientDocumentDto> GetDocumentSince(ObjectContext objectContext, Guid patientId, DateTime visitDate, Guid documentId);
        /// <summary>
        /// Get activity since last visit summary for the visits
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="patientId"></param>
        /// <param name="visitDate"></param>
        /// <returns></returns>
        ActivitySinceLastVisitSummaryDto GetSummary(ObjectContext objectContext, Guid patientId, DateTime visitDate);
        /// <summary>
        /// Set the additional information on the specified aslvSummary
        /// returning the updated patient information.
        /// </summary>
        /// <param name="objectContext">Context in which to set value</param>
        /// <param name="patientId">Id of the patient</param>
        /// <param name="asOfDate">As of date</param>
        /// <param name="aslvSummary">Activity since visit summary containing the new values</param>
        /// <returns>Patient information after the values are set</returns>
        ActivitySinceLastVisitSummaryDto SetSummary(ObjectContext objectContext, Guid patientId, NeoDate asOfDate, ActivitySinceLastVisitSummaryDto aslvSummary);
        /// <summary>
        /// Get the additional information for the specified aslvSummary
        /// returning the updated patient information.
        /// </summary>
        /// <param name="objectContext">Context in which to set value</param>
        /// <param name="patientId">Id of the patient</param>
        /// <returns>Patient information after the values are set</returns>
        CommandResult<ActivitySinceLastVisitSummaryDto> GetAdditionalInformation(ObjectContext objectContext, Guid patientId);
        /// <summary>
        /// Set the additional information on the specified aslvSummary
        /// returning the updated patient information.
        /// </summary>
        /// <param name="objectContext">Context in which to set value</param>
        /// <param name="patientId">Id of the patient</param>
        /// <param name="aslvSummary">Activity since visit summary containing the new values</param>
        /// <returns>Patient information after the values are set</returns>
        CommandResult<ActivitySinceLastVisitSummaryDto> SetAdditionalInformation(ObjectContext objectContext, Guid patientId, ActivitySinceLastVisitSummaryDto aslvSummary);
    }
}
