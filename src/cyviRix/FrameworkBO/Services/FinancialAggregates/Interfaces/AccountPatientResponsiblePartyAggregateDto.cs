namespace cyviRix.FrameworkBO.Services.FinancialAggregates.Interfaces
{
    /// <summary>
    /// The financial aggregate of one account with its patient and responsible party; callers only
    /// pass it through.
    /// </summary>
    public class AccountPatientResponsiblePartyAggregateDto
    {
    }
}
