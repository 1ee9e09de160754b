namespace cyviRix.FrameworkBO.Interfaces.ChargeTicket.ChargeTicketServiceArguments
{
    /// <summary>
    /// The arguments of adding a procedure to a visit from the charge ticket. No caller reads its members yet.
    /// </summary>
    public class AddVisitProcedureArgs
    {
    }
}
