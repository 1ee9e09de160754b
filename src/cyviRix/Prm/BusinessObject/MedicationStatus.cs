namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// State of a prescribed medication as of a date (see MedicationSIG.GetMedicationStatus).
    /// </summary>
    public enum MedicationStatus
    {
        Unknown = 0,
        HistoryPrescribed,
        NewOrReorderedThisVisit,
        Active_NewerOnList,
        Stopped_NewerOnList,
        Stopped,
        Inactive,
        VisitRefilled,
        Discontinued,
        Deleted
    }
}
