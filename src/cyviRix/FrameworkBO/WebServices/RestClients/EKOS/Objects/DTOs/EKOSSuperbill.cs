/*
 * Carries one claim to EKOS: its money totals, up to three insurance plan ids, 24 diagnosis slots,
 * dates and authorisation codes. It also nests the guarantor, procedures, notes and referring
 * provider, and each of these derives from CommonBase and carries its own MessageID. Here the
 * claim's notes travel as Note2. A note sent on its own uses EKOSSuperbillClaimNote, which has the
 * same four members.
 */
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A claim as published to the EKOS Claims resource: balances, insurances, diagnoses,
    /// guarantor, procedures with their postings, notes and referring provider.
    /// </summary>
    public class EKOSSuperbill : CommonBase
    {
        public string RemoteClaimID { get; set; }

        public string ExternalID { get; set; }

        public bool IsComplete { get; set; }

        public bool IsSettled { get; set; }

        /// <summary>
        /// Charge, Receipt, AdjustmentAmount and Balance are non-nullable and default to 0, whereas
        /// ApprovedAmount and the other nullable amounts can use null to mean "not given".
        /// </summary>
        public double Charge { get; set; }

        public double? ApprovedAmount { get; set; }

        public double Receipt { get; set; }

        public double AdjustmentAmount { get; set; }

        public double Balance { get; set; }

        public double? PaymentFromCurrentInsurance { get; set; }

        public double TotalInsurancePayment { get; set; }

        public double TotalPatientPayment { get; set; }

        public double? PaymentReceivedAtFrontOffice { get; set; }

        /// <summary>
        /// These are the primary, secondary and tertiary slots; each holds a plan id as a string
        /// and stays null when that plan is absent.
        /// </summary>
        public string PrimaryRemoteClientInsurancePlanID { get; set; }

        public string SecondaryRemoteClientInsurancePlanID { get; set; }

        public string TertiaryRemoteClientInsurancePlanID { get; set; }

        /// <summary>
        /// DX1 to DX24 are fixed, separate slots, the same 24 that each Procedure has; a 25th
        /// diagnosis has no member to go in.
        /// </summary>
        public string DX1 { get; set; }

        public string DX2 { get; set; }

        public string DX3 { get; set; }

        public string DX4 { get; set; }

        public string DX5 { get; set; }

        public string DX6 { get; set; }

        public string DX7 { get; set; }

        public string DX8 { get; set; }

        public string DX9 { get; set; }

        public string DX10 { get; set; }

        public string DX11 { get; set; }

        public string DX12 { get; set; }

        public string DX13 { get; set; }

        public string DX14 { get; set; }

        public string DX15 { get; set; }

        public string DX16 { get; set; }

        public string DX17 { get; set; }

        public string DX18 { get; set; }

        public string DX19 { get; set; }

        public string DX20 { get; set; }

        public string DX21 { get; set; }

        public string DX22 { get; set; }

        public string DX23 { get; set; }

        public string DX24 { get; set; }

        public DateTime? AdmissionDate { get; set; }

        public DateTime? DischargeDate { get; set; }

        public string authCodeCarrier1 { get; set; }

        public string authCodeCarrier2 { get; set; }

        public string authCodeCarrier3 { get; set; }

        public bool isReferralCode { get; set; }

        /// <summary>
        /// Guarantor derives unchanged from EKOSGuarantor, so it carries the full set of guarantor
        /// members, including its own RemotePatientID and MessageID.
        /// </summary>
        public Guarantor Guarantor { get; set; }

        public List<Procedure> Procedures { get; set; }

        public List<Note2> Notes { get; set; }

        public ReferringProvider Referringprovider { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }
    }
}
