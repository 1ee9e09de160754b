using System;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The user's options for printing chart notes: whether private and struck-out visits are shown.
    /// Content sources receive it from the template interpreter (or the remote sync-task call).
    /// </summary>
    [Serializable]
    public class RPNOptions
    {
        public bool ShowPrivateVisits { get; set; }

        public bool ShowStruckOutVisits { get; set; }
    }
}
