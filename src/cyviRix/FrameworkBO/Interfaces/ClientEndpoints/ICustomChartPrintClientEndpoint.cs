using System;

using cyviRix.Framework.Security;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.DisclosureReason;
using static cyviRix.Prm.BusinessObject.ListCustomNotePrint;
using cyviRix.Framework.CustomAttributes;
using System.Collections.Specialized;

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
    public interface ICustomChartPrintClientEndpoint
    {
        /// <summary>
        /// PrintPatientChartFromPortal
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="patientUid"></param>
        /// <param name="visitUid"></param>
        /// <param name="disclosure"></param>
        /// <returns></returns>
        byte[] PrintPatientChartFromPortal(CustomNoteParameters parms, System.Guid patientUid, Guid visitUid, string disclosure);
        /// <summary>
        /// PrintOneChart
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="patientUid"></param>
        /// <param name="visitUid"></param>
        /// <param name="disclosure"></param>
        /// <returns></returns>
        byte[] PrintOneChart(CustomNoteParameters parms, Guid patientUid, Guid visitUid, string disclosure = null); // parms arg is to support legacy printed charts.
        /// <summary>
        /// PrintChart
        /// </summary>
        /// <param name="patientUid"></param>
        /// <param name="visitUid"></param>
        /// <param name="parms"></param>
        /// <param name="dad"></param>
        /// <param name="auditData"></param>
        /// <returns></returns>
        ServerCustomChartPrintDtos.ReturnData PrintChart(
            Guid patientUid, 
            Guid visitUid, 
            CustomNoteParameters parms, 
            DiscloseAuditData dad,
            AuditData auditData
        );		// parms arg is to support legacy printed charts.
        /// <summary>
        /// PrintChartWithRecordDisclosure
        /// </summary>
        /// <param name="patientUid"></param>
        /// <param name="visitUid"></param>
        /// <param name="parms"></param>
        /// <param name="rdacd"></param>
        /// <param name="auditData"></param>
        /// <returns></returns>
        ServerCustomChartPrintDtos.ReturnData PrintChartWithRecordDisclosure(
            Guid patientUid,
            Guid visitUid,
            CustomNoteParameters parms,
            RecordDisclosureAuditCreationData rdacd,
            AuditData auditData
        );		// parms arg is to support legacy printed charts.
        /// <summary>
        /// AddDisclosureHeaderAndFooter
        /// </summary>
        /// <param name="documentData"></param>
        /// <param name="disclosureParameters"></param>
        /// <param name="returnType"></param>
        /// <returns></returns>
        ServerCustomChartPrintDtos.DocumentData AddDisclosureHeaderAndFooter(ServerCustomChartPrintDtos.DocumentData documentData, NameValueCollection disclosureParameters, ServerCustomChartPrintDtos.BinaryType returnType);
    }
}
