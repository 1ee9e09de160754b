using cyviRix.Framework.Interfaces;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Makes the composition root that one job run resolves its services from.
    /// </summary>
    public interface ICompositionRootFactory
    {
        ICompositionRoot CreateJobCompositionRoot(IDBContext dbContext);
    }
}
