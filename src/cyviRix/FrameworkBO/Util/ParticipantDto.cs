using System;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The patient taking part in a telehealth encounter.
    /// </summary>
    public class ParticipantDto
    {
        public string ParticipantReferenceId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime DOB { get; set; }

        public string ZipCode { get; set; }

        public string SalesforceClientId { get; set; }

        public string ProductReferenceId { get; set; }
    }
}
