using System;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// A container that builds services with their dependencies. Disposing it ends the lifetime of
    /// what it built.
    /// </summary>
    public interface ICompositionRoot : IDisposable
    {
        object GetInstance(Type serviceType);

        T GetInstance<T>() where T : class;
    }
}
