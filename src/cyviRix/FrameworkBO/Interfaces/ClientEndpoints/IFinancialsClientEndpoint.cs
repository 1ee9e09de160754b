using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.Services.Financials.Models;

namespace cyviRix.FrameworkBO.Interfaces.ClientEndpoints
{
    /// <summary>
    /// 
    /// It is sometimes preferrable to use a public interface over a public abstract class when constructing a contract for
    /// the clearinghouse adapter.  The main reason (at this time) is because WCF does not have the notion of an abstract
    /// base class and binding.  Once an interface is defined, the contract can then be bound to an implementation, such
    /// as the WcfClientEndpointBase:
    /// 
    ///     //Contract binding
    ///     myEndpoint = new WcfClientEndpointBase&lt;IClaimClearinghousAdapter&gt;(connectionString);
    ///     
    /// This prevents intellisense from being enabled on the WCF client proxy, but it allows the implementation of any 
    /// newly created contract.
    /// 
    /// </summary>   
    [WcfDependencyInjection]
    public interface IFinancialsClientEndpoint
    {
        /// <summary>
        /// Only entry point for writing off a superbill balance. All inputs travel in one args
        /// object, and the outcome comes back in a result object rather than as an exception.
        /// </summary>
        AR_SuperbillBalanceWriteoffResult SuperbillBalanceWriteoff(AR_SuperbillBalanceWriteoffArgs writeoffArgs);
    }

}
