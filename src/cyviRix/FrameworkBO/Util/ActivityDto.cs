using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The activity the telehealth server logged after an anchor: each entry with its own anchor,
    /// and the last anchor to pass to the next poll.
    /// </summary>
    public class ActivityDto
    {
        public long Anchor { get; set; }

        public List<Activity> Activities { get; set; }

        /// <summary>
        /// One logged event of an encounter.
        /// </summary>
        public class Activity
        {
            public long Anchor { get; set; }

            public string EncounterReferenceId { get; set; }

            public string ActivityType { get; set; }

            public DateTime ActivityDate { get; set; }
        }
    }
}
