namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Marks an object that can be handed to a service task as one of its contexts
    /// (<see cref="IServiceTask.Start"/>).
    /// </summary>
    public interface IContext
    {
    }
}
