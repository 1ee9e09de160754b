using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A ledger posting of a claim's procedure: a charge, payment, adjustment, distribution or
    /// transfer between liabilities.
    /// </summary>
    public class Posting : CommonBase
    {
        /// <summary>
        /// The kind of posting (PostingType); the ledger view gives the number.
        /// </summary>
        public enum PostingTypes
        {
            PAYMENT = 1
        }

        /// <summary>
        /// Who a payment came from (PaymentSource); postings that are not payments are CLAIM.
        /// </summary>
        public enum PaymentSources
        {
            CLAIM = 1,
            PATIENT = 2,
            INSURANCE = 3
        }

        /// <summary>
        /// How EKOS allocates the posting (PaymentAlloctionType).
        /// </summary>
        public enum PaymentAlloctionTypes
        {
            PASSTHROUGH = 1,
            OMIT = 2,
            PRIMARYINSURANCE = 3
        }

        /// <summary>
        /// How a payment was made (PaymentMethod).
        /// </summary>
        public enum PostingMethod
        {
            Other = 0,
            Check = 1,
            Cash = 2
        }

        public string RemotePostingID { get; set; }

        public int PostingType { get; set; }

        public int PaymentMethod { get; set; }

        public int PaymentSource { get; set; }

        public int PaymentAlloctionType { get; set; }

        public int TransferFrom { get; set; }

        public int TransferTo { get; set; }

        public double TotalAmount { get; set; }

        public double PaymentByPatient { get; set; }

        public double? AdjustmentAmount { get; set; }

        public DateTime? ClientDOP { get; set; }

        public string RemoteClientInsurancePlanID { get; set; }

        public Provider Provider { get; set; }

        public DateTime? RemoteCreatedOn { get; set; }
    }
}
