/*
 * Carries one insurance plan as plain data: its name, address and phone, its carrier and the
 * identifiers it goes by, and a set of flags for the kind of plan.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// An insurance plan as the practice's system knows it, with the flags of its kind of plan.
    /// </summary>
    public class ClientSystemPlan : CommonBase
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

        public string EDIBillingID { get; set; }

        /// <summary>
        /// Each kind-of-plan flag is a separate bool, and nothing here keeps them consistent with
        /// each other or with CarrierClass, so a plan may have several flags set or none.
        /// </summary>
        public bool IsPartA { get; set; }

        public bool IsPartB { get; set; }

        public bool IsMedicare { get; set; }

        public bool IsMedicaid { get; set; }

        public bool IsWC { get; set; }

        public bool IsBCBS { get; set; }

        public bool IsLocalPlan { get; set; }

        public string RemoteUserID { get; set; }

        /// <summary>
        /// Nullable, so an unknown update time stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public DateTime? RemoteUpdatedOn { get; set; }
    }
}
