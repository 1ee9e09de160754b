namespace Surescripts.RFS
{
    /// <summary>
    /// A drug of a step therapy.
    /// </summary>
    public partial class StepDrug
    {
        public DrugCoded1 StepDrugCoded { get; set; }
    }
}
