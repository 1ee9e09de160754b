using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// The note of a claim, published on its own to the EKOS ClaimNotes resource.
    /// </summary>
    public class EKOSSuperbillClaimNote : CommonBase
    {
        public string Text { get; set; }

        public string RemoteClaimNoteID { get; set; }

        public string RemoteUserID { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }
    }
}
