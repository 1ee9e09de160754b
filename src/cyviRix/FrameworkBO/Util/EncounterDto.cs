using System;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// An appointment as the telehealth server keeps it: an encounter with its participant.
    /// </summary>
    public class EncounterDto
    {
        public string EncounterReferenceId { get; set; }

        public DateTime EncounterStart { get; set; }

        public string SalesforceClientId { get; set; }

        public string ProductReferenceId { get; set; }

        public ParticipantDto Participant { get; set; }
    }
}
