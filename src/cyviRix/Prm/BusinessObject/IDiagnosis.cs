namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A diagnosis of any source (chart, record or visit), as the diagnosis service takes it;
    /// callers only pass it through.
    /// </summary>
    public interface IDiagnosis
    {
    }
}
