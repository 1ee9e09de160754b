namespace Surescripts.RFS
{
    /// <summary>
    /// The coded identity of a drug.
    /// </summary>
    public partial class DrugCoded1
    {
        public ProductCode ProductCode { get; set; }
    }
}
