namespace Surescripts.RFS
{
    /// <summary>
    /// A product code and what kind of code it is (see ProductQualifiersCodeExtended).
    /// </summary>
    public partial class ProductCode
    {
        public string Code { get; set; }

        public string Qualifier { get; set; }
    }
}
