/*
 * Extension that turns an unset Guid into a nullable one. Any non-empty Guid comes back unchanged,
 * wrapped as Guid?.
 */
using System;

namespace AppService.Frameworks.Core.Extensions
{
    public static class GuidExtensions
    {
        /// <summary>
        /// Guid.Empty becomes null.
        /// </summary>
        public static Guid? AsNullable(this Guid value)
        {
            if (value == Guid.Empty)
            {
                return null;
            }

            return value;
        }
    }
}
