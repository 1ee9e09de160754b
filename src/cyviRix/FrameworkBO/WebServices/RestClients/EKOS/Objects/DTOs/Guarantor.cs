namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs
{
    /// <summary>
    /// The responsible party of a claim: the same members as a published guarantor.
    /// </summary>
    public class Guarantor : EKOSGuarantor
    {
    }
}
