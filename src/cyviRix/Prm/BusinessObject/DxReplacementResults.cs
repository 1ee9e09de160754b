namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// What a diagnosis add-in gives back when it replaces a diagnosis; callers only pass it
    /// through.
    /// </summary>
    public class DxReplacementResults
    {
    }
}
