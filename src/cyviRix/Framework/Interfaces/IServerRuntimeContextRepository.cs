namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Gives the runtime context of the application server this code runs in.
    /// </summary>
    public interface IServerRuntimeContextRepository
    {
        IServerRuntimeContext CurrentRuntimeContext { get; }
    }
}
