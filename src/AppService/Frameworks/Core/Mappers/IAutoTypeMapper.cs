namespace AppService.Frameworks.Core.Mappers
{
    public interface IAutoTypeMapper<TSource, TDestination>
    {
        TDestination Map(TSource source);

        /// <summary>
        /// Copies the source onto an existing destination and returns it.
        /// </summary>
        TDestination Map(TSource source, TDestination destination);
    }
}
