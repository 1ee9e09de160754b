/*
 * Carries one claim line to EKOS: the CPT code, modifier and units, status and liability, amounts,
 * 24 diagnosis slots, billing and collection dates, the policy and reported plan, and the nested
 * notes and ledger postings. The two enums give the integer codes stored in Status,
 * ProcedureStatusID and a Posting's TransferFrom and TransferTo. Those properties are plain ints,
 * so code must cast between them and the enums.
 */
using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A procedure line of a claim with its amounts, diagnoses, billing dates, policy, notes and
    /// postings.
    /// </summary>
    public class Procedure : CommonBase
    {
        /// <summary>
        /// The claim status of a procedure (ProcedureStatusID).
        /// </summary>
        public enum ProcedureStatus
        {
            /// <summary>
            /// ProcedureStatusID holds the number, not the name, so renumbering changes the meaning
            /// of stored values; for example, a ProcedureStatusID of 4 reads as SUBMITTED.
            /// </summary>
            IN_PROGRESS = 1,
            DENIED = 2,
            COMPLETE = 3,
            SUBMITTED = 4,
            PENDING = 5,
            RESUBMITTED = 6
        }

        /// <summary>
        /// Who is liable for a procedure's balance (Status, and a posting's TransferFrom and
        /// TransferTo).
        /// </summary>
        public enum LiabilityOwner
        {
            /// <summary>
            /// Status is a non-nullable int that defaults to 0, which reads as NONE. For example, a
            /// Status of 2 means the primary insurance holds the balance, and a Posting with
            /// TransferFrom 2 and TransferTo 1 moves it to the patient.
            /// </summary>
            NONE = 0,
            PATIENT = 1,
            PRIMARYINSURANCE = 2,
            SECONDARYINSURANCE = 3,
            TERTIARYINSURANCE = 4
        }

        public string RemoteProcedureID { get; set; }

        public string CPTCode { get; set; }

        public string Modifier { get; set; }

        /// <summary>
        /// Units is a string, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string Units { get; set; }

        public string PlaceOfService { get; set; }

        public string Comment { get; set; }

        public bool IsGuarantorSelf { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Unlike Status, this is nullable: null means no claim status is set, not IN_PROGRESS.
        /// </summary>
        public int? ProcedureStatusID { get; set; }

        public string ProcedureSubStatusName { get; set; }

        public DateTime? DOS { get; set; }

        public DateTime? DOP { get; set; }

        /// <summary>
        /// These five amounts are non-nullable doubles that default to 0, so an amount that was
        /// never filled in cannot be told from a real zero.
        /// </summary>
        public double ChargeAmount { get; set; }

        public double ReceiptAmount { get; set; }

        public double AdjustAmount { get; set; }

        public double Balance { get; set; }

        public double ApprovedAmount { get; set; }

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

        public DateTime? PrimaryBilledDate { get; set; }

        public DateTime? SecondaryBilledDate { get; set; }

        public bool IsPrimaryBilledElectronic { get; set; }

        public bool IsSecondaryBilledElectronic { get; set; }

        /// <summary>
        /// Only the tertiary flag is nullable, and no tertiary billed date goes with it.
        /// </summary>
        public bool? IsTertiaryBilledElectronic { get; set; }

        public bool IsNonPar { get; set; }

        public DateTime? LastStatementDate { get; set; }

        public DateTime? CollectionTransferDate { get; set; }

        public bool IsInCollection { get; set; }

        public Policy Policy { get; set; }

        public PlanSentByClientSystem PlanSentByClientSystem { get; set; }

        public List<ProcedureNote> Notes { get; set; }

        public List<Posting> Postings { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }

        public string RemoteUserID { get; set; }
    }
}
