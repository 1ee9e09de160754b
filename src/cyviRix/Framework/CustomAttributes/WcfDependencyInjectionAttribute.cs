using System;

namespace cyviRix.Framework.CustomAttributes
{
    /// <summary>
    /// Marks a service interface that the WCF host resolves through dependency injection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    public sealed class WcfDependencyInjectionAttribute : Attribute
    {
    }
}
