/*
 * Describes a pharmacy clearinghouse: id, name, an assembly-qualified type name string, external
 * id, and inactive and test-mode flags.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class PharmacyClearinghouseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string AssemblyQualifiedName { get; set; }
        public string ExternalId { get; set; }
        public bool Inactive { get; set; }
        public bool TestMode { get; set; }
    }
}
