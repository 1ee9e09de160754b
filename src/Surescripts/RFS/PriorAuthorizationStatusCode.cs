namespace Surescripts.RFS
{
    /// <summary>
    /// The state of a prior authorization.
    /// </summary>
    public enum PriorAuthorizationStatusCode
    {
        A,
        D,
        F,
        N,
        R
    }
}
