/*
 * Reads and writes four Guid values stored in an XML column under a PatientMedicationData root
 * element. Every value goes through XmlValues, working on Root.
 */
using System;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Who prescribed a patient medication, where, and for which pharmacy
    /// (RelPatientMedication.DataXML).
    /// </summary>
    public class PatientMedicationData : XmlData
    {
        /// <summary>
        /// The third argument names the root element that the base class works with.
        /// </summary>
        public PatientMedicationData(IEntityObject owner, string column) : base(owner, column, "PatientMedicationData") { }

        public Guid PharmacyUid
        {
            get => XmlValues.GetGuid(Root, "PharmacyUid");
            // Each setter writes the value and then calls SetChanged(true), as every setter in
            // this class does. A new property should keep both steps.
            set { XmlValues.Set(Root, "PharmacyUid", value); SetChanged(true); }
        }

        public Guid ProviderUid
        {
            get => XmlValues.GetGuid(Root, "ProviderUid");
            set { XmlValues.Set(Root, "ProviderUid", value); SetChanged(true); }
        }

        public Guid SupervisingProviderUid
        {
            get => XmlValues.GetGuid(Root, "SupervisingProviderUid");
            set { XmlValues.Set(Root, "SupervisingProviderUid", value); SetChanged(true); }
        }

        public Guid ServiceSiteUid
        {
            get => XmlValues.GetGuid(Root, "ServiceSiteUid");
            set { XmlValues.Set(Root, "ServiceSiteUid", value); SetChanged(true); }
        }
    }
}
