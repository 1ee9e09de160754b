namespace Surescripts.RFS
{
    /// <summary>
    /// Whether a medication is a compound.
    /// </summary>
    public enum CompoundCode
    {
        Item0,
        Item1,
        Item2
    }
}
