using cyviRix.Framework.CustomAttributes;
using System;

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
    public interface ISmsClientEndpoint
    {
        /// <summary>
        /// Activates SMS for one integration partner. Unlike the email endpoint, there is no test
        /// mode flag and no Deactivate.
        /// </summary>
        bool Activate(Guid integrationPartnerUid);

        /// <summary>
        /// Reports whether the SMS service is licensed.
        /// </summary>
        bool IsSMSServiceLicensed();
    }
}
