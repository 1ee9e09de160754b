using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.MessageRxRefillData;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    /// <summary>
    /// The refill-response checks and the submission of a new electronic prescription.
    /// </summary>
    public partial class PrescribeService
    {
        /// <summary>
        /// The federal DEA classes (First Databank FederalDEAClassCode) of controlled substances
        /// that can be prescribed: schedules II to V.
        /// </summary>
        private static readonly string[] ControlledSubstanceClasses = { "2", "3", "4", "5" };

        /// <summary>
        /// The original prescription is the patient's visit medication whose eRx order id is the
        /// prescriber order number the pharmacy sent. The renewed medication differs from it when
        /// the drug (NDC, or the name when either has no NDC) or the directions differ. Items that
        /// are not plain accepts, or whose original or renewed medication cannot be found, are
        /// left as they are.
        /// </summary>
        public void SetAcceptWithChangesRequest(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid)
        {
            if (rxRefillItem.AcceptRefillRequest != 1 || rxRefillItem.RelVisitMedicationUid == Guid.Empty)
            {
                return;
            }
            RelVisitMedication renewed = new RelVisitMedicationFactory(objectContext).FindObject(rxRefillItem.RelVisitMedicationUid);
            RelVisitMedication original = FindOriginalPrescription(objectContext, patientUid, rxRefillItem.RequestInfo.PrescriberOrderNumber);
            if (renewed?.MedicationSIG == null || original?.MedicationSIG == null || original.RelVisitMedicationUid == renewed.RelVisitMedicationUid)
            {
                return;
            }
            if (!SameMedication(original.MedicationSIG, renewed.MedicationSIG))
            {
                rxRefillItem.AcceptRefillRequest = 2;
            }
        }

        public bool ValidateRxRefill(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid, Guid currentUserGuid)
        {
            return EPrescribeWarnings(objectContext, rxRefillItem, patientUid, currentUserGuid, false).Count == 0;
        }

        /// <summary>
        /// Blocking: no patient; no sending user; no prescriber, or one that is not a provider; an
        /// electronic (RxChange) item without the pharmacy's request id; an accepted item (1 or
        /// 2) without its renewed visit medication, or with one of another patient. Advisory: an
        /// accepted electronic item whose renewed medication is not queued for transmission, so
        /// the acceptance is recorded as non-electronic.
        /// </summary>
        public List<string> EPrescribeWarnings(ObjectContext objectContext, RxRefillItem rxRefillItem, Guid patientUid, Guid currentUserGuid, bool includeAdvisories)
        {
            List<string> warnings = new List<string>();
            if (patientUid == Guid.Empty)
            {
                warnings.Add("The refill response has no patient.");
            }
            if (currentUserGuid == Guid.Empty)
            {
                warnings.Add("The refill response has no sending user.");
            }
            if (rxRefillItem.ProviderUid == Guid.Empty || new ProviderFactory(objectContext).FindObject(rxRefillItem.ProviderUid) == null)
            {
                warnings.Add("The refill response has no prescriber.");
            }
            if (rxRefillItem.RefillRequestSource == RequestSource.RxChange && string.IsNullOrWhiteSpace(rxRefillItem.RequestInfo.MessageID))
            {
                warnings.Add("The pharmacy's refill request id is missing, so the response cannot be related to it.");
            }
            if (rxRefillItem.AcceptRefillRequest == 1 || rxRefillItem.AcceptRefillRequest == 2)
            {
                RelVisitMedication renewed = rxRefillItem.RelVisitMedicationUid == Guid.Empty
                    ? null
                    : new RelVisitMedicationFactory(objectContext).FindObject(rxRefillItem.RelVisitMedicationUid);
                if (renewed == null)
                {
                    warnings.Add("An accepted refill needs the renewed medication.");
                }
                else if (renewed.Visit == null || renewed.Visit.PatientUid != patientUid)
                {
                    warnings.Add("The renewed medication belongs to another patient.");
                }
                else if (includeAdvisories && rxRefillItem.RefillRequestSource == RequestSource.RxChange && renewed.eRxStatusUid != SystemGuid.eRxQueueForTransmissionStatusUid)
                {
                    warnings.Add("The renewed medication is not queued for transmission; the acceptance is recorded as non-electronic.");
                }
            }
            return warnings;
        }

        /// <summary>
        /// An accept with changes (2) replaces the prescription; for a controlled substance (a
        /// dispensable of the medication's First Databank MEDID, or of its NDC when it has none,
        /// in DEA schedule II to V) that is not allowed.
        /// </summary>
        public bool IsIllegalEPCSReplace(int acceptRefillRequest, RelVisitMedication relVisitMedication)
        {
            return acceptRefillRequest == 2 && IsControlledSubstance(relVisitMedication?.MedicationSIG);
        }

        /// <summary>
        /// A pharmacy configured for e-prescribing gets an outbound NEWRX transmission for the
        /// medication, which is then marked prescribed electronically and sent; the caller saves.
        /// Otherwise nothing is queued, the medication is marked prescribed with the reason in its
        /// status message, and null is returned.
        /// </summary>
        public TransmissionOutbound SubmitERx(Visit visit, Guid currentUserGuid, ListPharmacy pharmacy, RelVisitMedication relVisitMedication)
        {
            if (pharmacy != null)
            {
                relVisitMedication.PharmacyUid = pharmacy.PharmacyUid;
            }
            ListPharmacy target = pharmacy ?? relVisitMedication.Pharmacy;
            DateTime now = DateTime.Now;
            relVisitMedication.Prescribed = true;
            relVisitMedication.LastModifiedByUid = currentUserGuid;
            relVisitMedication.LastModifiedDate = now;
            if (target?.MasterPharmacy == null || !target.MasterPharmacy.ConfiguredForEPrescribing())
            {
                relVisitMedication.StatusMessage = "Not sent electronically: the pharmacy does not accept electronic prescriptions.";
                return null;
            }

            TransmissionOutbound transmission = new TransmissionOutboundFactory(relVisitMedication.Context).CreateObject();
            transmission.TransmissionType = "NEWRX";
            transmission.ForeignObjectUid = relVisitMedication.RelVisitMedicationUid;
            transmission.TransmissionControlXML = string.Format(CultureInfo.InvariantCulture,
                "<NewRx><VisitUid>{0}</VisitUid><RelVisitMedicationUid>{1}</RelVisitMedicationUid><PharmacyUid>{2}</PharmacyUid></NewRx>",
                visit?.VisitUid ?? relVisitMedication.VisitUid, relVisitMedication.RelVisitMedicationUid, target.PharmacyUid);
            transmission.Description = "NewRx queued at " + now.ToString(CultureInfo.InvariantCulture);
            transmission.LastModifiedByUid = currentUserGuid;
            transmission.LastModifiedDate = now;

            relVisitMedication.FulfillmentMethod = RelVisitMedication.FulfillmentMethods.Erx;
            relVisitMedication.FulfillmentDateTime = now;
            relVisitMedication.FormularyXML.DeliveryMethod = "E";
            relVisitMedication.SetStatus(RelVisitMedication.Statuss.Sent, null);
            return transmission;
        }

        private static RelVisitMedication FindOriginalPrescription(ObjectContext objectContext, Guid patientUid, string prescriberOrderNumber)
        {
            if (patientUid == Guid.Empty || string.IsNullOrWhiteSpace(prescriberOrderNumber))
            {
                return null;
            }
            string orderNumber = prescriberOrderNumber.Trim();
            return new VisitFactory(objectContext).Find("PatientUid = {0}", patientUid)
                .SelectMany(visit => visit.RelVisitMedicationVisit)
                .FirstOrDefault(rvm => string.Equals(rvm.eRxRequest.TransmissionInfo.OrderID, orderNumber, StringComparison.OrdinalIgnoreCase));
        }

        private static bool SameMedication(MedicationSIG original, MedicationSIG renewed)
        {
            bool sameDrug = !string.IsNullOrWhiteSpace(original.NDC) && !string.IsNullOrWhiteSpace(renewed.NDC)
                ? string.Equals(original.NDC.Trim(), renewed.NDC.Trim(), StringComparison.OrdinalIgnoreCase)
                : string.Equals((original.DrugName ?? string.Empty).Trim(), (renewed.DrugName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
            return sameDrug && string.Equals((original.FullTextSIG ?? string.Empty).Trim(), (renewed.FullTextSIG ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsControlledSubstance(MedicationSIG medicationSIG)
        {
            if (medicationSIG == null)
            {
                return false;
            }
            ViewFindDispensableFactory factory = new ViewFindDispensableFactory(medicationSIG.Context);
            IEnumerable<ViewFindDispensable> dispensables = medicationSIG.FDB_MEDID != 0
                ? factory.Find("MEDID = {0}", medicationSIG.FDB_MEDID)
                : string.IsNullOrWhiteSpace(medicationSIG.NDC) ? Enumerable.Empty<ViewFindDispensable>() : factory.Find("NDC = {0}", medicationSIG.NDC.Trim());
            return dispensables.Any(d => ControlledSubstanceClasses.Contains((d.FederalDEAClassCode ?? string.Empty).Trim()));
        }
    }
}
