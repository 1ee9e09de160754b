namespace Surescripts.RFS
{
    /// <summary>
    /// A pharmacy named in a benefit response.
    /// </summary>
    public partial class PharmacyType
    {
        public PharmacyIdentification Identification { get; set; }

        public string BusinessName { get; set; }
    }
}
