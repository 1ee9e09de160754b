/*
 * Holds a claim procedure note as a CommonBase DTO, with its text and the remote IDs of both the
 * note and its procedure.
 */
using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// A note of a claim's procedure.
    /// </summary>
    public class ProcedureNote : CommonBase
    {
        public string Text { get; set; }

        public string RemoteProcedureNoteID { get; set; }

        public string RemoteProcedureID { get; set; }
    }
}
