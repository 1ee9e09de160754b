// Stand-in for the Neo ORM: Neo.Core.Util's LINQ helper Except with a comparison delegate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Neo.Core.Util
{
    public static class EnumerableExtensions
    {
        /// <summary>The items of first for which no item of second compares equal.</summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> comparer)
        {
            List<T> others = second.ToList();
            return first.Where(item => !others.Any(other => comparer(item, other)));
        }
    }
}
