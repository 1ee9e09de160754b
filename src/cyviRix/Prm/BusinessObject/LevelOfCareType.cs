namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The level of medical decision making of a visit (VisitComplexity.LevelOfCare).
    /// </summary>
    public enum LevelOfCareType
    {
        None = 0,
        StraightForward = 1,
        LowComplexity = 2,
        ModerateComplexity = 3,
        HighComplexity = 4
    }
}
