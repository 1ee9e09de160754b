using System;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
    /// <summary>
    /// The e-prescribing client service: the prescribe service it submits through, and the
    /// patient medication list and pharmacy lookups the refill responses use.
    /// </summary>
    public partial class PrescribeClientService
    {
        private readonly IPrescribeService _prescribeService;

        public PrescribeClientService(IPrescribeService prescribeService)
        {
            _prescribeService = prescribeService;
        }

        /// <summary>
        /// Puts the visit medication on the patient's medication list: the patient medication of
        /// the same patient and SIG now points at this visit medication, with the prescriber,
        /// supervising prescriber, service site and pharmacy of the visit and the start and stop
        /// dates of the SIG. Without one, a new patient medication entered from the visit is made,
        /// unless haveRpmReferenceUniqueMedicationSig says one exists already; then null is
        /// returned. The caller saves.
        /// </summary>
        public RelPatientMedication AddVisitToPatientMedication(RelVisitMedication relVisitMedication, bool haveRpmReferenceUniqueMedicationSig = false)
        {
            Visit visit = relVisitMedication.Visit;
            RelPatientMedicationFactory factory = new RelPatientMedicationFactory(relVisitMedication.Context);
            RelPatientMedication rpm = factory.FindFirst("PatientUid = {0} AND MedicationSIGUid = {1}", visit.PatientUid, relVisitMedication.MedicationSIGUid);
            if (rpm == null)
            {
                if (haveRpmReferenceUniqueMedicationSig)
                {
                    return null;
                }
                rpm = factory.CreateObject();
                rpm.PatientUid = visit.PatientUid;
                rpm.MedicationSIGUid = relVisitMedication.MedicationSIGUid;
                rpm.EnteredFromVisitUid = visit.VisitUid;
            }
            rpm.RelVisitMedicationUid = relVisitMedication.RelVisitMedicationUid;
            rpm.DataXML.ProviderUid = visit.ProviderUid;
            rpm.DataXML.SupervisingProviderUid = visit.SupervisingProviderUid;
            rpm.DataXML.ServiceSiteUid = visit.ServiceSiteUid;
            rpm.DataXML.PharmacyUid = relVisitMedication.PharmacyUid;
            rpm.UpdateCompleted();
            return rpm;
        }

        /// <summary>
        /// The master pharmacy and pharmacy clearinghouse of the practice pharmacy; the ids are
        /// left as they are when the pharmacy or its master pharmacy is unknown.
        /// </summary>
        public void GetPharmacyBasedIds(Guid pharmacyId, ref Guid masterPharmacyId, ref Guid pharmacyClearinghouseId, ObjectContext oc)
        {
            ListPharmacy pharmacy = new ListPharmacyFactory(oc).FindObject(pharmacyId);
            if (pharmacy?.MasterPharmacy == null)
            {
                return;
            }
            masterPharmacyId = pharmacy.MasterPharmacyUid;
            pharmacyClearinghouseId = pharmacy.MasterPharmacy.PharmacyClearinghouseUid;
        }
    }
}
