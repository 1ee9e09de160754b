using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A patient note sent to EKOS as plain text.
    /// </summary>
    public class Note : CommonBase
    {
        public string Text { get; set; }

        public string RemotePatientNoteID { get; set; }

        public string RemoteUserID { get; set; }

        public DateTime? RemoteCreatedOn { get; set; }
    }
}
