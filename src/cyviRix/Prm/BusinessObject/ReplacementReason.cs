namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Why a diagnosis add-in is asked to replace a diagnosis; callers only pass it through.
    /// </summary>
    public enum ReplacementReason
    {
    }
}
