/*
 * Typed wrapper that forwards each Map call to an injected AutoMapper IMapper, fixing the source
 * and destination pair. The two-argument Map fills the given destination and returns what
 * AutoMapper returns.
 */
using AutoMapper;

namespace AppService.Frameworks.Core.Mappers
{
    /// <summary>
    /// IAutoTypeMapper over the application's AutoMapper configuration.
    /// </summary>
    public class AutoTypeMapper<TSource, TDestination> : IAutoTypeMapper<TSource, TDestination>
    {
        private readonly IMapper _mapper;

        public AutoTypeMapper(IMapper mapper)
        {
            // A null mapper is stored as is and throws NullReferenceException at the first Map
            // call.
            _mapper = mapper;
        }

        public TDestination Map(TSource source)
        {
            return _mapper.Map<TSource, TDestination>(source);
        }

        public TDestination Map(TSource source, TDestination destination)
        {
            return _mapper.Map(source, destination);
        }
    }
}
