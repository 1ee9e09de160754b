namespace cyviRix.FrameworkBO.Interfaces.ChargeTicket.ChargeTicketServiceArguments
{
    /// <summary>
    /// The arguments of the charge ticket reads (service ordered, service performed, visit checkout). No caller reads its members yet.
    /// </summary>
    public class GetDetailsArgs
    {
    }
}
