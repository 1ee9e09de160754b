/*
 * Describes the insurance plan, carrier and carrier class that the practice's system reported for
 * a procedure. Procedure holds it in PlanSentByClientSystem, next to its Policy.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// The plan of the policy a procedure is billed to, as the practice's system sent it.
    /// </summary>
    public class PlanSentByClientSystem : CommonBase
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string PhoneNumber { get; set; }

        public string PhoneTypeName { get; set; }

        public string Carrier { get; set; }

        public string RemoteCarrierID { get; set; }

        public string CarrierClass { get; set; }

        public string RemoteClientInsurancePlanID { get; set; }

        /// <summary>
        /// The seven Is flags are independent bools that default to false. Nothing in this class
        /// keeps them mutually exclusive, so a plan can be flagged as both Medicare and BCBS.
        /// </summary>
        public bool IsPartA { get; set; }

        public bool IsPartB { get; set; }

        public bool IsMedicare { get; set; }

        public bool IsMedicaid { get; set; }

        public bool IsWC { get; set; }

        public bool IsBCBS { get; set; }

        public bool IsLocalPlan { get; set; }

        public string RemoteUserID { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }
    }
}
