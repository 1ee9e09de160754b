namespace cyviRix.FrameworkBO.Interfaces.FNDManager
{
    /// <summary>
    /// Factory of the FND patient history services. The immunization history service takes it but
    /// calls none of its members.
    /// </summary>
    public interface IFndPatientHistoryFactory
    {
    }
}
