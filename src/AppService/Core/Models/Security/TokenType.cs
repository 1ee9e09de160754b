/*
 * Token type enum declared with no named values.
 */
namespace AppService.Core.Models.Security
{
    public enum TokenType
    {
    }
}
