namespace cyviRix.FrameworkBO.Services.Email.Models
{
    /// <summary>
    /// Intended to be used in conjunction with T82Id_9001 to determine
    /// the T82Flags that were applied depending on Block(s) desired.
    /// </summary>
    public enum EmailBlockStatusMasterState
    {        
        /// <summary>
        /// A flags value can sit between none and all of the blocks, so the middle state is needed.
        /// </summary>
        Unblocked,
        PartiallyBlocked,
        FullyBlocked
    }
}
