/*
 * Declares one accessor that returns a TransactionPortalPortType client.
 */
using cyviRix.FrameworkBO.TransactionPortal;
namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface ITransactionPortalPortTypeService
    {        
        TransactionPortalPortType GetClient();
    }
}
