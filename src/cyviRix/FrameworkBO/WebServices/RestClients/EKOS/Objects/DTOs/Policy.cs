/*
 * Describes one insurance policy: the subscriber's identity and address, the policy and group
 * numbers, the validity dates and the plan. The same type is used for each entry of
 * EKOSPatient.Policies and for the single Policy of a Procedure.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// An insurance policy of a patient with its subscriber and plan.
    /// </summary>
    public class Policy : CommonBase
    {
        public string RemotePatientPolicyID { get; set; }

        public string RemoteSubscriberID { get; set; }

        public string SubscriberAddress { get; set; }

        public string SubscriberAddress1 { get; set; }

        public string SubscriberAddress2 { get; set; }

        public string SubscriberCity { get; set; }

        public string SubscriberState { get; set; }

        public string SubscriberZip { get; set; }

        public DateTime? SubscriberDOB { get; set; }

        public string SubscriberGender { get; set; }

        public string SubscriberName { get; set; }

        public string SubscriberLastName { get; set; }

        public string SubscriberFirstName { get; set; }

        public string SubscriberMiddleName { get; set; }

        public string SubscriberRelation { get; set; }

        /// <summary>
        /// Defaults to false and is stored apart from SubscriberRelation; nothing here keeps the
        /// two consistent.
        /// </summary>
        public bool IsSubscriberSelf { get; set; }

        public string PolicyNumber { get; set; }

        public string GroupNumber { get; set; }

        /// <summary>
        /// EffectiveFrom and ExpiryDate are nullable, so a missing start or end date is null rather
        /// than a default date.
        /// </summary>
        public DateTime? EffectiveFrom { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public ClientSystemPlan ClientSystemPlan { get; set; }
    }
}
