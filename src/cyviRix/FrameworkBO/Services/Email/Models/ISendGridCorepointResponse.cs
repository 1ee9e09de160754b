/*
 * Declares a response object that is filled from raw text through ProcessRawContent and that
 * exposes the raw request, the raw response and an ActionResult outcome.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.FrameworkBO.Services.Email.Models
{
    public interface ISendGridCorepointResponse
    {        
        void ProcessRawContent(string value);
 

        #region Base ServerResponse properties
        // only for debugging response
        string ResponseRaw { get; set; }
        // only for debugging request
        string RequestRaw { get; set; }

        ActionResult Result { get; set; }
        #endregion
    }
}
