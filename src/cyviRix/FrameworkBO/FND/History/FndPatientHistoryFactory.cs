using cyviRix.FrameworkBO.Interfaces.FNDManager;

namespace cyviRix.FrameworkBO.FND.History
{
    /// <summary>
    /// The FND patient history factory the composition root hands to the history services.
    /// </summary>
    public class FndPatientHistoryFactory : IFndPatientHistoryFactory
    {
    }
}
