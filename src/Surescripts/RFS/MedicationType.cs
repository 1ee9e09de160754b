namespace Surescripts.RFS
{
    /// <summary>
    /// A medication of a benefit response.
    /// </summary>
    public partial class MedicationType
    {
        public DrugCoded1 DrugCoded { get; set; }
    }
}
