/*
 * Checks whether a CancelRx can be sent for a patient medication. It follows the medication to the
 * visit that prescribed it, adds one message for each blocking reason it finds, and answers true
 * only when no message was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    /// <summary>
    /// E-prescribing checks.
    /// </summary>
    public partial class PrescribeService : IPrescribeService
    {
        /// <summary>
        /// A CancelRx needs a prescription of a visit that was sent electronically, is not deleted,
        /// dispensed or rejected, and a prescriber whose directory entry at the visit's service site
        /// is enabled for cancel.
        /// </summary>
        public bool CanCancelRxMedication(RelPatientMedication relPatientMedication, out List<string> errors)
        {
            // Assigned first, so errors is never null, even on the early return.
            errors = new List<string>();
            RelVisitMedication visitMedication = relPatientMedication.RelVisitMedication;
            if (visitMedication == null)
            {
                errors.Add("Cancel Rx is not available.  The medication was not prescribed in a visit.");
                // Stops here because every later check reads the visit medication.
                return false;
            }

            if (visitMedication.IsDelete)
            {
                errors.Add("Cancel Rx is not available.  The prescription has been deleted.");
            }

            // The status checks sit in an else chain, so a prescription that was not sent
            // electronically gets only that message. The deleted check above can still add a
            // second one.
            if (!visitMedication.Prescribed || visitMedication.FulfillmentMethod != RelVisitMedication.FulfillmentMethods.Erx)
            {
                errors.Add("Cancel Rx is not available.  The prescription was not sent electronically.");
            }
            else if (visitMedication.Status == RelVisitMedication.Statuss.Dispensed)
            {
                errors.Add("Cancel Rx is not available.  The pharmacy has already dispensed the prescription.");
            }
            else if (visitMedication.Status == RelVisitMedication.Statuss.Rejected)
            {
                errors.Add("Cancel Rx is not available.  The pharmacy rejected the prescription.");
            }

            Visit visit = visitMedication.Visit;
            // The prescriber comes from the patient medication's own data, else from its SIG, else
            // from the visit, else Guid.Empty. For example, with an empty DataXML provider and a
            // SIG that has a provider, the SIG's provider is used.
            Guid providerUid = relPatientMedication.DataXML.ProviderUid != Guid.Empty
                ? relPatientMedication.DataXML.ProviderUid
                : (relPatientMedication.MedicationSIG != null && relPatientMedication.MedicationSIG.ProviderUid != Guid.Empty
                    ? relPatientMedication.MedicationSIG.ProviderUid
                    : (visit == null ? Guid.Empty : visit.ProviderUid));
            Guid serviceSiteUid = relPatientMedication.DataXML.ServiceSiteUid != Guid.Empty
                ? relPatientMedication.DataXML.ServiceSiteUid
                : (visit == null ? Guid.Empty : visit.ServiceSiteUid);
            // One active directory entry with cancel enabled for that prescriber and site is
            // enough; inactive entries are ignored.
            bool cancelEnabled = new ProviderDirectoryFactory(relPatientMedication.Context)
                .Find("ProviderUid = {0} AND ServiceSiteUid = {1}", providerUid, serviceSiteUid)
                .Any(directory => !directory.Inactive && directory.IsCancelRxEnabled);
            if (!cancelEnabled)
            {
                errors.Add("Cancel Rx is not available.  The prescriber is not enabled for Cancel Rx at this service site.");
            }

            // Several reasons can be reported together; for example, a deleted prescription whose
            // prescriber is not enabled yields two messages.
            return !errors.Any();
        }
    }
}
