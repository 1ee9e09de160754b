/*
 * Selects where ReadBlockStatusAll reads email block statuses from: local or provider.
 */
namespace cyviRix.FrameworkBO.Interfaces.ClientEndpoints
{
    public enum BlockStatusSourceEnum
    {
        Local = 0,
        Provider = 1,
    }
}
