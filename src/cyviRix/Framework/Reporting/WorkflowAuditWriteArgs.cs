namespace cyviRix.Framework.Reporting
{
    /// <summary>
    /// What a workflow audit records: the workflow's name and its log.
    /// </summary>
    public class WorkflowAuditWriteArgs
    {
        public string WorkflowDescription { get; set; }

        public WorkflowLog WorkflowLog { get; set; }
    }
}
