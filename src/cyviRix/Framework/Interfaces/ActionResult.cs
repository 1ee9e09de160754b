namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The outcome of an action or remote call.
    /// </summary>
    public class ActionResult
    {
    }
}
