namespace Surescripts.RFS
{
    /// <summary>
    /// The identifiers of a pharmacy.
    /// </summary>
    public partial class PharmacyIdentification
    {
        public string NCPDPID { get; set; }
    }
}
