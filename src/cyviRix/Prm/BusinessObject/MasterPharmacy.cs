/*
 * Entity wrapper over a DataRow for a directory pharmacy. The related clearinghouse, address and
 * three phones are each read and assigned through their key columns. SpecialtyTypeXML is a
 * SpecialtyTypeData view over an XML column, created once and cached. ListPharmacyMasterPharmacy
 * lists the ListPharmacy rows that point back to this pharmacy. The methods at the end answer
 * capability questions from the stored flags, from the service level bits, or from a fixed value.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A pharmacy of the e-prescribing directory.
    /// </summary>
    public partial class MasterPharmacy : EntityObject
    {
        /// <summary>
        /// Created on the first read of SpecialtyTypeXML and kept for the life of this object.
        /// Every caller on this instance shares one view bound to the SpecialtyTypeXML column.
        /// </summary>
        private SpecialtyTypeData specialtyTypeXML;

        public MasterPharmacy(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid MasterPharmacyUid { get => Get<Guid>(); set => Set(value); }
        public string PharmacyID { get => Get<string>(); set => Set(value); }
        public string NPI { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string CrossStreet { get => Get<string>(); set => Set(value); }
        public string Email { get => Get<string>(); set => Set(value); }
        public bool MailOrderEnabled { get => Get<bool>(); set => Set(value); }
        public bool IsFaxOnly { get => Get<bool>(); set => Set(value); }
        public bool IsEPCSPharmacy { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Directory service level bits; bit 1 is new prescriptions.
        /// </summary>
        public int ServiceLevelCode { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Reads and writes the same ServiceLevelCode column as a nullable int, so a stored null
        /// reaches the caller as null.
        /// </summary>
        public int? ServiceLevelCodeNull { get => Get<int?>("ServiceLevelCode"); set => Set(value, "ServiceLevelCode"); }

        public Guid PharmacyClearinghouseUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The setter goes through SetRelated, which points PharmacyClearinghouseUid at the given
        /// object. The address and phone setters below work the same way.
        /// </summary>
        public ListPharmacyClearinghouse PharmacyClearinghouse { get => GetRelated<ListPharmacyClearinghouse>("PharmacyClearinghouseUid"); set => SetRelated("PharmacyClearinghouseUid", value); }

        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public Address Address { get => GetRelated<Address>("AddressUid"); set => SetRelated("AddressUid", value); }

        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Phone Phone1 { get => GetRelated<Phone>("Phone1Uid"); set => SetRelated("Phone1Uid", value); }
        public Guid Phone2Uid { get => Get<Guid>(); set => Set(value); }
        public Phone Phone2 { get => GetRelated<Phone>("Phone2Uid"); set => SetRelated("Phone2Uid", value); }
        public Guid Phone3Uid { get => Get<Guid>(); set => Set(value); }
        public Phone Phone3 { get => GetRelated<Phone>("Phone3Uid"); set => SetRelated("Phone3Uid", value); }

        public SpecialtyTypeData SpecialtyTypeXML => specialtyTypeXML ?? (specialtyTypeXML = new SpecialtyTypeData(this, "SpecialtyTypeXML"));

        /// <summary>
        /// The ListPharmacy rows whose MasterPharmacyUid column holds this pharmacy's key.
        /// </summary>
        public IEntityObjectList<ListPharmacy> ListPharmacyMasterPharmacy => GetRelatedList<ListPharmacy>("MasterPharmacyUid");

        public bool GetIsEpcsEnabled()
        {
            // Only the stored IsEPCSPharmacy flag is consulted.
            return IsEPCSPharmacy;
        }

        /// <summary>
        /// True when the pharmacy takes new prescriptions electronically.
        /// </summary>
        public bool ConfiguredForEPrescribing()
        {
            // Tests bit 1 alone. A code of 3 gives 3 & 1 = 1, so true; a code of 2 gives 0, so
            // false. Other bits never change the result.
            return (ServiceLevelCode & 1) == 1;
        }

        /// <summary>
        /// Longest SIG text the pharmacy takes (NCPDP SCRIPT 2017071 sig text).
        /// </summary>
        public int SigDirectionsMaxLength()
        {
            // Fixed at 1000 for every pharmacy; no column is read.
            return 1000;
        }
    }

    public class MasterPharmacyFactory : ObjectFactory<MasterPharmacy>
    {
        public MasterPharmacyFactory(ObjectContext context) : base(context) { }
    }
}
