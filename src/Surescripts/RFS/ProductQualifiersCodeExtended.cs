namespace Surescripts.RFS
{
    /// <summary>
    /// What a product code is (ND: a National Drug Code).
    /// </summary>
    public enum ProductQualifiersCodeExtended
    {
        ND
    }
}
