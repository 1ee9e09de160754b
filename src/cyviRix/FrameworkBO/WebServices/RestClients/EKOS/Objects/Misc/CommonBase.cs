namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc
{
    /// <summary>
    /// Base of the EKOS objects: every object sent carries the id of the outbound transmission
    /// (MessageID) it belongs to.
    /// </summary>
    public abstract class CommonBase
    {
        /// <summary>
        /// The HTTP method a request is sent with; NONE is sent like POST.
        /// </summary>
        public enum HTTPMethod
        {
            NONE = 0,
            POST = 1,
            DELETE = 2
        }

        public string MessageID { get; set; }
    }
}
