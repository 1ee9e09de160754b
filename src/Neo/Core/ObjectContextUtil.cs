using Neo.Extensions;

namespace Neo.Core
{
    /// <summary>
    /// Extension methods that add additional functionality
    /// to the <see cref="ObjectContext"/>.
    /// </summary>
    public static class ObjectContextUtil
    {
        /// <summary>
        /// Saves the changes with audit.
        /// </summary>
        /// <param name="objectContext">The context.</param>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditDescription">The audit description.</param>
        public static void SaveChangesWithAudit(this ObjectContext objectContext, string auditType, string auditDescription)
        {
            // Audit type and description are attached to the context before the save so that save
            // can pick them up.
            ObjectContextExtensions.AuditType(objectContext, auditType);
            ObjectContextExtensions.AuditDescription(objectContext, auditDescription);
            // Saves with 30 as its second argument.
            objectContext.SaveChanges(true, 30);
        }
    }
}
