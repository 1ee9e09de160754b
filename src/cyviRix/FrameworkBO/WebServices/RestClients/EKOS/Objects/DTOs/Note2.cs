/*
 * Carries one claim note nested in an EKOSSuperbill's Notes list: its text, remote id, author and
 * update time.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A note of a claim.
    /// </summary>
    public class Note2 : CommonBase
    {
        public string Text { get; set; }

        public string RemoteClaimNoteID { get; set; }

        public string RemoteUserID { get; set; }

        public DateTime? RemoteUpdatedOn { get; set; }
    }
}
