using System.Collections;
using System.Collections.Generic;
using AutoMapper;

namespace AppService.Frameworks.Core.Extensions
{
    /// <summary>
    /// Maps objects through the application's AutoMapper configuration. The composition root sets
    /// Mapper when it builds that configuration.
    /// </summary>
    public static class MapperExtensions
    {
        public static IMapper Mapper { get; set; }

        public static T Map<T>(this object source)
        {
            return Mapper.Map<T>(source);
        }

        public static IEnumerable<T> MapType<T>(this IEnumerable source)
        {
            foreach (object item in source)
            {
                yield return Mapper.Map<T>(item);
            }
        }
    }
}
