namespace Surescripts.RFS
{
    /// <summary>
    /// The type of a pharmacy in a benefit response.
    /// </summary>
    public enum PharmacyType1
    {
        Item90DayAtRetail,
        Mail,
        Retail,
        Specialty
    }
}
