namespace cyviRix.Prm.BusinessObject.MessageRxRefillData
{
    /// <summary>
    /// Where a refill request came from. Any other stored value counts as an electronic request.
    /// </summary>
    public enum RequestSource
    {
        RxChange = 1,
        Manual = 2,
        RxHubManual = 3
    }
}
