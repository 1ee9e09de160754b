namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// Marks a handler of one kind of batch process; the kinds of work it does are declared by the
    /// interfaces that extend it.
    /// </summary>
    public interface IBatchProcessHandlers
    {
    }
}
