namespace cyviRix.FrameworkBO.Services.Notifications.Models
{
    /// <summary>
    /// The kind of record a <see cref="PrmEntityIdentifier"/> names.
    /// </summary>
    public enum PrmEntityIdentifierType
    {
        PatientUid = 1
    }
}
