using System;

namespace cyviRix.Framework.CustomAttributes
{
    /// <summary>
    /// Marks a service class that jobs resolve through dependency injection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class JobDependencyInjectionAttribute : Attribute
    {
    }
}
