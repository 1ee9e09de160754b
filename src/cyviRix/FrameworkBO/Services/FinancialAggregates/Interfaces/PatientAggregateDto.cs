namespace cyviRix.FrameworkBO.Services.FinancialAggregates.Interfaces
{
    /// <summary>
    /// The financial aggregate of one patient; callers only pass it through.
    /// </summary>
    public class PatientAggregateDto
    {
    }
}
