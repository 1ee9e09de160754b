namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A diagnosis already on the patient record (current patient profile); callers only pass it
    /// through.
    /// </summary>
    public class CppDiagnosis
    {
    }
}
