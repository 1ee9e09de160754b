namespace FrameworkBO.WebServices
{
    /// <summary>
    /// The registration that the registration server gave a practice database, as stored in it.
    /// </summary>
    public class RegistrationInfo
    {
        public string CustomerNumber { get; set; }

        public string CustomerName { get; set; }

        /// <summary>
        /// True when the registration server registered the database for testing only.
        /// </summary>
        public bool TestLicense { get; set; }

        /// <summary>
        /// The licence XML (&lt;License&gt; with its Asset elements); null when none is stored.
        /// </summary>
        public string CustomerLicense { get; set; }
    }
}
