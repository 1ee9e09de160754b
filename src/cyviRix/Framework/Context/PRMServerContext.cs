namespace cyviRix.Framework.Context
{
    /// <summary>
    /// A PRM application server that work can be handed to.
    /// </summary>
    public class PRMServerContext : ServerContext
    {
        public PRMServerContext(string server, int port)
            : base(server, port)
        {
        }
    }
}
