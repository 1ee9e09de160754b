/*
 * Exposes one row of an insurance view, keyed by Uid, joining a person's policy with its plan,
 * carrier and subscriber columns. Every property reads or writes its column through the base
 * class's Get and Set. SubscriberAddress follows SubscriberAddressUid to the related Address
 * entity. The factory builds these objects within a given ObjectContext and adds no members of its
 * own.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An insurance policy of a person with its plan and subscriber, as sent to EKOS.
    /// </summary>
    [Entity(PrimaryKey = "Uid")]
    public partial class ViewEKOSInsuranceInformation : EntityObject
    {
        public ViewEKOSInsuranceInformation(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Uid is the key named in the Entity attribute, and nothing in this class makes PersonUid
        /// unique.
        /// </summary>
        public Guid Uid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid InsurancePlanUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Address { get => Get<string>(); set => Set(value); }
        public string City { get => Get<string>(); set => Set(value); }
        public string State { get => Get<string>(); set => Set(value); }
        public string Zip { get => Get<string>(); set => Set(value); }
        public string Phone { get => Get<string>(); set => Set(value); }
        public string PhoneTypeName { get => Get<string>(); set => Set(value); }
        public string Carrier { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Carrier is text while CarrierID is a Guid, and this class does not keep the two in
        /// agreement.
        /// </summary>
        public Guid CarrierID { get => Get<Guid>(); set => Set(value); }
        public string AccountType { get => Get<string>(); set => Set(value); }
        public string EDIBillingID { get => Get<string>(); set => Set(value); }
        public Guid RemoteSubscriberID { get => Get<Guid>(); set => Set(value); }
        public Guid SubscriberAddressUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The birth date is nullable, so a subscriber without one reads as null rather than as a
        /// default date.
        /// </summary>
        public DateTime? SubscriberDOB { get => Get<DateTime?>(); set => Set(value); }
        public string SubscriberGender { get => Get<string>(); set => Set(value); }
        public string SubscriberName { get => Get<string>(); set => Set(value); }
        public string SubscriberLastName { get => Get<string>(); set => Set(value); }
        public string SubscriberFirstName { get => Get<string>(); set => Set(value); }
        public string SubscriberMiddleName { get => Get<string>(); set => Set(value); }
        public string SubscriberRelation { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// This is kept as an int beside the text SubscriberRelation, and nothing here checks that
        /// the two agree.
        /// </summary>
        public int IsSubscriberSelf { get => Get<int>(); set => Set(value); }
        public string PolicyNumber { get => Get<string>(); set => Set(value); }
        public string GroupNumber { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Both ends of the policy period are nullable, so any date-range check has to decide what
        /// a null start or a null end means.
        /// </summary>
        public DateTime? EffectiveFrom { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? ExpiryDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// The getter calls GetRelated on SubscriberAddressUid on every read and keeps no copy
        /// itself.
        /// </summary>
        public Address SubscriberAddress => GetRelated<Address>("SubscriberAddressUid");
    }

    public class ViewEKOSInsuranceInformationFactory : ObjectFactory<ViewEKOSInsuranceInformation>
    {
        public ViewEKOSInsuranceInformationFactory(ObjectContext context) : base(context) { }
    }
}
