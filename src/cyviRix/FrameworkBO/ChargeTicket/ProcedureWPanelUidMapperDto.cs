/*
 * Pairs a procedure or procedure item with a display order for sorting; the procedure pairing also
 * carries a panel id left as Guid.Empty when unset.
 */
using AppService.Core.Models.ChargeTicket;
using cyviRix.Prm.BusinessObject;
using System;

namespace cyviRix.FrameworkBO.ChargeTicket
{
    public class ProcedureWPanelUidMapperDto
    {
        public ListProcedure Procedure { get; set; }
        public Guid ProcedurePanelUid { get; set; } = Guid.Empty;
        public int DisplayOrder { get; set; } = 0;

    }
    public class SortableChargeTicketProcItemDto
    {
        /// <summary>
        /// Starts as a new order-service detail, so Item is non-null until something assigns over
        /// it.
        /// </summary>
        public IChargeTicketProcItemDto Item { get; set; } = new ChargeTicketOrderServiceDetailDto();
        public int DisplayOrder { get; set; } = 0;
    }
}
