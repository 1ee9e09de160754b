namespace cyviRix.Prm.BusinessObject
{
    /// <summary>A change-prescription work item; callers only pass it through.</summary>
    public class ChangeRxItem
    {
    }
}
