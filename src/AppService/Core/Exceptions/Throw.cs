/*
 * Guard helper: IfNull throws ArgumentNullException with the caller's parameter name whenever
 * value is null.
 */
using System;

namespace AppService.Core.Exceptions
{
    public static class Throw
    {
        public static void IfNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
