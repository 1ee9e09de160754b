using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// Base of the sources that describe a person (provider, patient): adds the phones and e-mails.
    /// </summary>
    public abstract class PersonContentSource : ContentSourceBase
    {
        protected PersonContentSource()
            : base()
        {
        }

        /// <summary>
        /// Writes prefix + PrimaryEmail and SecondaryEmail, one prefix + &lt;PhoneType&gt; + Phone per
        /// phone type (the first phone of a type wins, e.g. ProviderFaxPhone), and prefix +
        /// MainPhone: Phone1, or the first phone with a number. Phones without a number are left out.
        /// </summary>
        protected void FormatPhoneAndEmail(string prefix, Person person)
        {
            if (person == null)
            {
                return;
            }
            if (IsNotEmptyString(person.Email1))
            {
                FormatElement(prefix + "PrimaryEmail", person.Email1.Trim());
            }
            if (IsNotEmptyString(person.Email2))
            {
                FormatElement(prefix + "SecondaryEmail", person.Email2.Trim());
            }

            List<string> written = new List<string>();
            Phone main = null;
            foreach (Phone phone in new[] { person.Phone1, person.Phone2, person.Phone3, person.Phone4 })
            {
                if (phone == null || !IsNotEmptyString(phone.PhoneNumber))
                {
                    continue;
                }
                if (main == null)
                {
                    main = phone;
                }
                string name = prefix + MakeValidXMLName(phone.PhoneType) + "Phone";
                if (!written.Contains(name))
                {
                    FormatElement(name, phone.PhoneNumber.Trim());
                    written.Add(name);
                }
            }
            if (main != null)
            {
                FormatElement(prefix + "MainPhone", main.PhoneNumber.Trim());
            }
        }
    }
}
