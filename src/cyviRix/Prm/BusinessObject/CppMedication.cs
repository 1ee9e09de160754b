namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A medication already on the patient record (current patient profile) that a prescription
    /// can start from; callers only pass it through.
    /// </summary>
    public class CppMedication
    {
    }
}
