/*
 * Models a person: PersonBase holds the stored columns, and Person adds related records reached
 * through the uid columns, formatted names and a computed age. All three name properties go
 * through Join, which drops blank parts and trims the rest, so a missing piece leaves no stray
 * separator. Age reads the birthdate only after checking the column for a database null.
 * PreferredPhoneNumber scans the four phone slots in a fixed order.
 */
using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class PersonBase : EntityObject
    {
        protected PersonBase(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Lets callers name the key column without repeating the string literal.
        /// </summary>
        public static class Column
        {
            public const string PersonUid = "PersonUid";
        }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public string Prefix { get => Get<string>(); set => Set(value); }
        public string FirstName { get => Get<string>(); set => Set(value); }
        public string MiddleName { get => Get<string>(); set => Set(value); }
        public string LastName { get => Get<string>(); set => Set(value); }
        public string Suffix { get => Get<string>(); set => Set(value); }
        public NeoDate Birthdate { get => Get<NeoDate>(); set => Set(value); }
        public Guid GenderUid { get => Get<Guid>(); set => Set(value); }
        public string SocialSecurityNumber { get => Get<string>(); set => Set(value); }
        public string Email1 { get => Get<string>(); set => Set(value); }
        public string Email2 { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public Guid Address1Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Address2Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone2Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone3Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone4Uid { get => Get<Guid>(); set => Set(value); }
    }

    public partial class Person : PersonBase
    {
        public Person(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Each related property passes the name of the uid column holding the link, so renaming a
        /// column means changing these strings too.
        /// </summary>
        public ListGender Gender => GetRelated<ListGender>("GenderUid");
        public Address Address1 => GetRelated<Address>("Address1Uid");
        public Address Address2 => GetRelated<Address>("Address2Uid");
        public Phone Phone1 => GetRelated<Phone>("Phone1Uid");
        public Phone Phone2 => GetRelated<Phone>("Phone2Uid");
        public Phone Phone3 => GetRelated<Phone>("Phone3Uid");
        public Phone Phone4 => GetRelated<Phone>("Phone4Uid");

        /// <summary>
        /// The patient record of this person, or null.
        /// </summary>
        public Patient PatientPerson => GetRelated<Patient>("PersonUid");

        /// <summary>
        /// Uses PersonUid as the linking column, the same key PatientPerson uses.
        /// </summary>
        public IEntityObjectList<UserPRM> UserPRMPerson => GetRelatedList<UserPRM>("PersonUid");

        /// <summary>
        /// "Last, First".
        /// </summary>
        public string Name => Join(", ", LastName, FirstName);

        /// <summary>
        /// "First Middle Last".
        /// </summary>
        public string FullName => Join(" ", FirstName, MiddleName, LastName);

        /// <summary>
        /// "Prefix First Middle Last Suffix".
        /// </summary>
        public string FullNameFormal => Join(" ", Prefix, FirstName, MiddleName, LastName, Suffix);

        /// <summary>
        /// Age in whole years today, or empty without a birthdate.
        /// </summary>
        public string Age
        {
            get
            {
                // A missing birthdate gives an empty string instead of an age, and the cast below
                // never runs on a database null.
                if (IsDBNullValue("Birthdate"))
                {
                    return string.Empty;
                }
                // Only the date part is kept, so a stored time of day cannot shift the result.
                DateTime birth = ((DateTime)Birthdate).Date;
                DateTime today = DateTime.Today;
                // Starts from the difference in calendar years, then takes one off if this year's
                // birthday is still ahead. Example: born 15 September, today 1 March fourteen
                // calendar years later; years is 14, today minus 14 years is 1 March of the birth
                // year, which is before the birth, so 13 is returned. Someone born on 29 February
                // counts a year older on 1 March in non-leap years.
                int years = today.Year - birth.Year;
                if (birth > today.AddYears(-years))
                {
                    years--;
                }
                return years.ToString();
            }
        }

        /// <summary>
        /// The first of Phone1..Phone4 that holds a number, or null.
        /// </summary>
        public Phone PreferredPhoneNumber()
        {
            // Phone1 to Phone4 are tried in that order; a phone with a null, empty or whitespace
            // number is skipped like an empty slot, so all-blank phones give null.
            return new[] { Phone1, Phone2, Phone3, Phone4 }.FirstOrDefault(p => p != null && !string.IsNullOrWhiteSpace(p.PhoneNumber));
        }

        private static string Join(string separator, params string[] parts)
        {
            // With no middle name, FullName puts one space between first and last name rather than
            // two; if every part is blank the result is an empty string.
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }
    }

    public class PersonFactory : ObjectFactory<Person>
    {
        public PersonFactory(ObjectContext context) : base(context) { }
    }
}
