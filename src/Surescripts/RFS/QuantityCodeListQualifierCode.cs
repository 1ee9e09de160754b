namespace Surescripts.RFS
{
    /// <summary>
    /// What a quantity in a benefit response counts (NCPDP code list qualifier).
    /// </summary>
    public enum QuantityCodeListQualifierCode
    {
        Item40,
        UQ,
        Item87,
        CF,
        QS
    }
}
