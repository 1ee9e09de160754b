// Stand-in for the Neo ORM: the audit type and description a context carries into its next save.
using Neo.Core;

namespace Neo.Extensions
{
    public static class ObjectContextExtensions
    {
        /// <summary>Stores the audit type in the context's ExtendedProperties["AuditType"].</summary>
        public static void AuditType(this ObjectContext context, string auditType)
        {
            context.ExtendedProperties["AuditType"] = auditType;
        }

        /// <summary>Stores the audit description in the context's ExtendedProperties["AuditDescription"].</summary>
        public static void AuditDescription(this ObjectContext context, string auditDescription)
        {
            context.ExtendedProperties["AuditDescription"] = auditDescription;
        }
    }
}
