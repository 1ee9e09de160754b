/*
 * A job that is started with the IJobHost that runs it.
 */
using ApplicationServer.Interfaces.Jobs;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDependencyInjectionJob
    {
        void Start(IJobHost jobHost);
    }
}
