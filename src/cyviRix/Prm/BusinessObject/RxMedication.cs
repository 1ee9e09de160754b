namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A medication as carried in an NCPDP message; callers only pass it through.
    /// </summary>
    public class RxMedication
    {
    }
}
