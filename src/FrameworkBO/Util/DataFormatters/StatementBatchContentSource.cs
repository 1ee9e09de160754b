using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Neo.Core;
using cyviRix.FrameworkBO.Util.ChartAccess;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// Content source for statement batches. It writes only the Statement wrapper with its UID;
    /// FormatElements adds no fields, and Navigate returns an empty list.
    /// </summary>
    internal class StatementBatchContentSource : ContentSourceBase
    {
        /// <summary>
        /// Names of the tag or field objects that can be used in the
        /// configurable report templates.
        /// </summary> 
        public enum FieldNames
        {
            CaseNumber,         // Statement.Case.Number
            CaseName,           // Statement.Case.Name
            CaseStartDate,      // Statement.Case.StartDate
            CaseEndDate,        // Statement.Case.EndDate
            CaseAuthorizationCode,  // Statement.Case.AuthorizationCode
            CaseTypeName,       // Statement.Case.CatalogCaseType.CatalogDescription
            CasePhaseName,      // Statement.Case.CatalogCasePhase.CatalogDescription
            CaseModules,        // Statement.Case.Modules
            CaseModule,         // Statement.Case.Module
            Header,             // Header row of a Table
            Column,             // Column of a table
            Row,
            TextLine,
            CaseEduForms,
            CaseEduForm,
            Notes,
            CaseModuleDetail,
        }

        #region Constructors

        /// <summary>
        /// Constructor that takes no arguments.
        /// </summary>
        public StatementBatchContentSource()
        {
        }
        #endregion

        #region Content Source Overrides

        /// <summary>
        /// Queries the Content Source for requested data. This routine should be
        /// used when the content of one source is being loaded from within the
        /// Load call of another source.
        /// </summary>
        /// <param name="inWriter">Output XmlTextWriter</param>
        /// <param name="prefix">Text to prepend to element names</param>
        /// <param name="context">Object Context to be used for database access.</param>
        /// <param name="fieldsRequestedDocument">Document element listing the required fields.</param>
        /// <param name="inCaseUid">UID for the object whose data is being loaded by this content source.</param>
        /// <param name="data">Data in Xml format used to save new  or changed data in the database.</param>
        /// <param name="fieldParameters">Optional data field provided in the Neo UI Engine
        /// calls to passes additional data with specific meaning to one or more content sources.</param>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument, Guid inCaseUid, string data, string fieldParameters)
        {

            writer = inWriter;
            Prefix = prefix;

            // The first context given is kept for later nested loads; later calls do not replace
            // it.
            if (objectContext == null)
            {
                objectContext = context;
            }

            if (LoadData(objectContext, inCaseUid, fieldsRequestedDocument))
            {
                FormatElements();
            }
        }

        /// <summary>
        /// Queries the Content Source for requested data. This routine should be
        /// used when the content of the Task is not being loaded by another content source.
        /// A call to the Save method will retrieve the resulting Xml text.
        /// </summary>
        /// <param name="context">Object Context to be used for database access.</param>
        /// <param name="fieldsRequestedDocument">Node containing the list of required fields.</param>
        /// <param name="inCaseUid">UID for the object whose data is being loaded by this content source.</param>
        /// <param name="data">Data in Xml format used to save new  or changed data in the database.</param>
        /// <param name="fieldParameters">Optional data field provided in the Neo UI Engine
        /// calls to passes additional data with specific meaning to one or more content sources.</param>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid inCaseUid, string data, string fieldParameters)
        {
            // The stand-alone load writes a Statement element carrying the UID as an attribute,
            // but only when LoadData accepts the UID.
            if (LoadData(context, inCaseUid, fieldsRequestedDocument))
            {

                if (objectContext == null)
                {
                    objectContext = context;
                }
                InitializeOutput();

                writer.WriteStartElement("Statement");

                // The attribute has to be written before FormatElements adds child content, since
                // attributes must follow the start element directly.
                writer.WriteAttributeString("StatementUid", inCaseUid.ToString());

                FormatElements();

                writer.WriteEndElement();
            }

        }

        /// <summary>
        /// Since we are using the writeEndDocument method rather than
        /// writeEndElement, this method's primary purpose is to get
        /// the written Xml string out of the OutputString MemoryStream.
        /// </summary>       
        public override string Save()
        {
            if (writer == null)
            {
                return "";
            }
            return TerminateOutput();
        }

        /// <summary>
        /// Not implemented at this time.
        /// </summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
        {
            // List maintenance Navigate
            if (fromRootObject == "StatementBatch")
            {
                // A StatementBatch root always gives an empty list, so callers get no items rather
                // than null. Any other root gives null.
                List<Guid> uids = new List<Guid>();
                return uids;
            }
            return null;
        }
        #endregion

        #region Util

        /// <summary>
        /// Checks whether the requested data can be loaded.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="inCaseUid">UID for the object that is being loaded.</param>
        /// <param name="fields">Document element listing the required fields.</param>
        /// <returns>False if inCaseUid is Guid.Empty or context objects are used;
        /// otherwise true.</returns>
        protected bool LoadData(ObjectContext context, Guid inCaseUid, string fields)
        {
            // An empty UID means there is nothing to load, so no output is started.
            if (inCaseUid == Guid.Empty)
            {
                return false;
            }

            // With context objects there is no local object to read, so loading is refused.
            // Otherwise it succeeds without any database fetch.
            if (UseContextObjects)
            {
                return false;
            }
            else
            {
                return true; // Special case that does not have native database object
            }
        }

        /// <summary>
        /// Load requested field and substructure elements into the start element.
        /// </summary>
        protected void FormatElements()
        {
        }
        #endregion

    }
}
