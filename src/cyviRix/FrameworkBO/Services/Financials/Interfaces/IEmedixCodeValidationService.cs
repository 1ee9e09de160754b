/*
 * Declares the claim code validation workflow for superbills identified by Guid. A superbill is
 * formatted into a request buffer, the codes are scrubbed against a URL with a user and password,
 * and the XML responses are processed. Most members take the caller's ObjectContext.
 */
using Neo.Core;
using System;
using System.Xml;

namespace cyviRix.FrameworkBO.Services.Financials.Interfaces
{
    public interface IEmedixCodeValidationService
    {
        object StartRegularOne(object[] parameters);
        /// <summary>
        /// Unlike StartRegularOne, this member uses params, so callers can pass loose arguments
        /// instead of building an array.
        /// </summary>
        object StartSecureOne(params object[] parameters);

        string CallContentSource(string contentSourceAQN, string fieldsDesired, Guid uid,			
			string data, string passthruParms,
			ObjectContext oc);
        void CreateSendComplianceRequests(string data);
        bool ErrorLevelCausesReset(string errorLevel);
        /// <summary>
        /// requestBuffer is passed by ref, so the formatted superbill is written back into the
        /// caller's string variable.
        /// </summary>
        void FormatSuperbill(Guid superbillUid, ref string requestBuffer, ObjectContext oc);
        bool GetInformationResponseSetting(ObjectContext oc);
        void GetProductParameters(ObjectContext oc);
        string GetSuperbillStatusName(Guid superbillStatusUid, ObjectContext oc);
        string ProcessClaim(Guid superbillUid, ObjectContext oc);
        void ProcessClaims(Guid[] superbillUids, ObjectContext oc);
        void ProcessResponse(Guid superbillUid, string xmlText, ObjectContext oc);
        Guid[] RemoveSuperbillsWithOnlyDontClaim(Guid[] superbillUids, ObjectContext oc);
        /// <summary>
        /// Errors come back through the ref strError argument, separately from the returned string.
        /// </summary>
        string ScrubCodes(string requestBuffer, string strUrl, string strUser, string strPassword, ref string strError);
        /// <summary>
        /// percentCompleted is an out parameter, so every caller must supply a variable to receive
        /// it.
        /// </summary>
        void SetProgress(int stepNumber, string message, out int percentCompleted);
        void SetWarningBoundary(string setting);
        void SetStatusChangeBoundary(string setting);
        string TranslateErrorLevel(XmlNode error);
    }
}
