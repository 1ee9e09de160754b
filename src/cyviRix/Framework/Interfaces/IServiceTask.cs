namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A task the application server runs: started with its parameters and contexts, it reports
    /// progress and can be asked to stop.
    /// </summary>
    public interface IServiceTask
    {
        string StatusMessage { get; }

        int StatusPercentComplete { get; }

        bool Cancel { get; set; }

        object Start(object[] parameters, IContext[] contexts);
    }
}
