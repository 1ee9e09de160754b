using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The practice-wide settings; one row.
    /// </summary>
    public partial class PracticeSettings : EntityObject
    {
        private PatientInternetEmails patientEmails;

        public PracticeSettings(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PracticeSettingsUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public Guid MainAddressUid { get => Get<Guid>(); set => Set(value); }
        public Guid MainPhoneUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// The message routing of the patient portal; holds the sub message type uids that have a
        /// queue.
        /// </summary>
        public string RoutePatientMessages { get => Get<string>(); set => Set(value); }

        public int TriggerReplicationSeconds { get => Get<int>(); set => Set(value); }

        public Address MainAddress => GetRelated<Address>("MainAddressUid");
        public Phone MainPhone => GetRelated<Phone>("MainPhoneUid");

        public PatientInternetEmails PatientEmails => patientEmails ?? (patientEmails = new PatientInternetEmails(this, "PatientEmails"));

        /// <summary>
        /// The practice settings row: read through the data store when fromDataStore is true,
        /// otherwise only from the objects the context already holds. Null when there is none.
        /// </summary>
        public static PracticeSettings GetPracticeSettings(ObjectContext context, bool fromDataStore)
        {
            if (fromDataStore)
            {
                return new PracticeSettingsFactory(context).FindAllObjects().FirstOrDefault();
            }
            return context.GetLocalObject<PracticeSettings>(new FetchSpecification(typeof(PracticeSettings)));
        }
    }

    public class PracticeSettingsFactory : ObjectFactory<PracticeSettings>
    {
        public PracticeSettingsFactory(ObjectContext context) : base(context) { }
    }
}
