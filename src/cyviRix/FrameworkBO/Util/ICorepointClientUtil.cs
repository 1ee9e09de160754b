namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The client of the Corepoint integration engine that outbound messages go through; callers
    /// only pass it through.
    /// </summary>
    public interface ICorepointClientUtil
    {
    }
}
