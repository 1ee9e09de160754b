namespace cyviRix.FrameworkBO.Interfaces.ChargeTicket.ChargeTicketServiceArguments
{
    /// <summary>
    /// The arguments of removing a procedure from a visit on the charge ticket. No caller reads its members yet.
    /// </summary>
    public class DeleteVisitProcedureArgs
    {
    }
}
