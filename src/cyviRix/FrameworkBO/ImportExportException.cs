/*
 * Exception that Import raises when the incoming data is not valid XML or when the root element's
 * name or uid does not match the import location.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.FrameworkBO
{
    [Serializable] //Important for obtaining the ability to pass this exception through remoting.
    public class ImportExportException : Exception
    {
        /// <summary>
        /// Without arguments, the message is a fixed developer-facing text rather than an import
        /// error description.
        /// </summary>
        public ImportExportException() :
            base("Developer: The method or operation is not implemented.")
        {
        }

        public ImportExportException(string message) :
            base(message)
        {
        }

        public ImportExportException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which deserialization requires.
        /// </summary>
        protected ImportExportException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
