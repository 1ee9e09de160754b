namespace FrameworkBO.MobileLogging
{
    /// <summary>
    /// The log of the hosted Mobile REST service.
    /// </summary>
    public interface IMobileLog
    {
        void Message(string message);
    }
}
