/*
 * Picks the find control service for an id and the current user's token type. TryGet reports
 * failure through its bool and an error message, while Get returns the service directly.
 */
using AppService.Core.Models.Security;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IFindControlServiceFactory
    {
        bool TryGet(ObjectContext oc, string Id, TokenType currentUserTokenType, out IFindControlService service, out string errorMsg);
        IFindControlService Get(ObjectContext oc, string Id, TokenType currentUserTokenType);
    }
}
