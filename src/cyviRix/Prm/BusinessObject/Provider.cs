/*
 * Models a care provider whose row shares its key with a person: PersonUid is the primary key and
 * also the link Person follows. ProviderBase holds the stored columns and two enums that give
 * meaning to the short role and license columns. Provider adds related lookups, lists of rows
 * linked through ProviderUid, and a patient email settings object built on first use.
 * GetPrimaryPhone reaches phones only through the related person.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PersonUid")]
    public abstract partial class ProviderBase : EntityObject
    {
        protected ProviderBase(DataRow row, ObjectContext context) : base(row, context) { }

        public static class Column
        {
            public const string PersonUid = "PersonUid";
        }

        /// <summary>
        /// Role of a provider row; stored in ProviderRoleID.
        /// </summary>
        public enum ProviderRoleIDs : short
        {
            /// <summary>
            /// Stored as short values in ProviderRoleID; cast to compare, since that property is a
            /// plain short.
            /// </summary>
            Provider = 1,
            OtherProvider = 2,
            Patient = 3
        }

        /// <summary>
        /// License bits held in ProviderLicense; a row may carry several.
        /// </summary>
        [Flags]
        public enum ProviderLicenses : short
        {
            None = 0,
            /// <summary>
            /// Each license is its own bit, so a row licensed for EMR and Prm stores 5 (1 + 4) in
            /// ProviderLicense.
            /// </summary>
            EMR = 1,
            PM = 2,
            Prm = 4
        }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public string NPI { get => Get<string>(); set => Set(value); }
        public string SPI { get => Get<string>(); set => Set(value); }
        public string DEA { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public Guid SpecialtyUid { get => Get<Guid>(); set => Set(value); }
        public Guid DefaultServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid FinancialCenterUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Holds a ProviderRoleIDs value as a short; nothing here checks that it is one of the
        /// three defined values.
        /// </summary>
        public short ProviderRoleID { get => Get<short>(); set => Set(value); }
        /// <summary>
        /// A combination of ProviderLicenses bits; test one with a mask, such as (ProviderLicense
        /// &amp; (short)ProviderLicenses.PM) != 0.
        /// </summary>
        public short ProviderLicense { get => Get<short>(); set => Set(value); }
        public decimal? FTE { get => Get<decimal?>(); set => Set(value); }
        public bool UsePracticeSettingsPatientEmails { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    /// <summary>
    /// A person who provides care; keyed by the person.
    /// </summary>
    [Entity(PrimaryKey = "PersonUid")]
    public partial class Provider : ProviderBase
    {
        /// <summary>
        /// Created on the first read of PatientEmails and then reused, so every read on this object
        /// returns the same instance.
        /// </summary>
        private PatientInternetEmails patientEmails;

        public Provider(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Follows this row's own PersonUid, since the provider and the person share the key.
        /// </summary>
        public Person Person => GetRelated<Person>("PersonUid");
        public ListSpecialty Specialty => GetRelated<ListSpecialty>("SpecialtyUid");
        public ListServiceSite DefaultServiceSite => GetRelated<ListServiceSite>("DefaultServiceSiteUid");

        /// <summary>
        /// The provider's own patient email settings (used unless UsePracticeSettingsPatientEmails).
        /// </summary>
        public PatientInternetEmails PatientEmails => patientEmails ?? (patientEmails = new PatientInternetEmails(this, "PatientEmails"));

        /// <summary>
        /// These lists match another entity's ProviderUid column against this provider's key.
        /// </summary>
        public IEntityObjectList<ProviderSignature> ProviderSignatureProvider => GetRelatedList<ProviderSignature>("ProviderUid");
        public IEntityObjectList<ClaimFormatValue> ClaimFormatValueProvider => GetRelatedList<ClaimFormatValue>("ProviderUid");
        public IEntityObjectList<ProviderEPCS> ProviderEPCSProvider => GetRelatedList<ProviderEPCS>("ProviderUid");

        /// <summary>
        /// The first of the person's phones with the given phone type, or null.
        /// </summary>
        public Phone GetPrimaryPhone(Guid phoneTypeUid)
        {
            // Read once into a local so the lookup runs a single time; with no person there are no
            // phones to search.
            Person person = Person;
            if (person == null)
            {
                return null;
            }
            // The slots are checked in order and the first type match wins, so with two phones of
            // the same type the lower slot is returned.
            foreach (Phone phone in new[] { person.Phone1, person.Phone2, person.Phone3, person.Phone4 })
            {
                // Empty slots are skipped; unlike Person.PreferredPhoneNumber, a match is returned
                // even when its number is blank.
                if (phone != null && phone.PhoneTypeUid == phoneTypeUid)
                {
                    return phone;
                }
            }
            return null;
        }
    }

    public class ProviderFactory : ObjectFactory<Provider>
    {
        public ProviderFactory(ObjectContext context) : base(context) { }
    }
}
