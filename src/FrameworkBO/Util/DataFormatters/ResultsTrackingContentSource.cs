using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Neo.Core;
using Neo.Framework;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// Content source that writes one ObservationOrder as XML for report templates, and lists a
    /// patient's order UIDs for navigation. Holds the loaded order between LoadData and
    /// FormatElements, so one instance serves one order per load.
    /// </summary>
    class ResultsTrackingContentSource : ContentSourceBase
    {
        /// <summary>
        /// Names of the tag or field objects that can be used in the
        /// configurable report templates.
        /// </summary> 
        public enum FieldNames
        {
            Description,
            Notes,
            OrderDate,
            ResultsLinkedDate,
            RelatedProcedure,
            Laboratory,
            Template,
            AttachmentType,
            ApprovedDate,
            /// <summary>
            /// Written only when AbnormalFlagCode is L, H, A or N; any other code writes no
            /// element.
            /// </summary>
            ResultsRating,      // Not usually used - just for special cases
            ResultedDate,
            CollectedDate,
            ReceivedDate,
            PerformedDate,
            Observations,
            Header,
            Row,      
            Column,
            List,
            Item,
        }

        #region Constructors

        /// <summary>
        /// Constructor that takes no arguments.
        /// </summary>
        public ResultsTrackingContentSource()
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
        /// <param name="objectContext">Object Context to be used for database access.</param>
        /// <param name="fieldsRequestedDocument">Document element listing the required fields.</param>
        /// <param name="resultsUid">UID for the ObservationOrder object whose data is being loaded by this content source.</param>
        /// <param name="data">Data in Xml format used to save new  or changed data in the database.</param>
        /// <param name="fieldParameters">Optional data field provided in the Neo UI Engine
        /// calls to passes additional data with specific meaning to one or more content sources.</param>
        public override void Load(XmlTextWriter inWriter, string prefix, ObjectContext objectContext, string fieldsRequestedDocument, Guid resultsUid, string data, string fieldParameters)
        {
            // The nested overload writes into the caller's writer, with no start or end element of
            // its own, so the caller owns the enclosing element.
            writer = inWriter;
            Prefix = prefix;
            // LoadData returns false when the order is not found, and then nothing is written at
            // all.
            if (this.LoadData(objectContext, resultsUid, fieldsRequestedDocument))
            {

                this.FormatElements();
            }
        }

        /// <summary>
        /// Queries the Content Source for requested data. This routine should be
        /// used when the content of the Task is not being loaded by another content source.
        /// A call to the Save method will retrieve the resulting Xml text.
        /// </summary>
        /// <param name="context">Object Context to be used for database access.</param>
        /// <param name="fieldsRequestedDocument">Node containing the list of required fields.</param>
        /// <param name="resultsUid">UID for the ObservationOrder object whose data is being loaded by this content source.</param>
        /// <param name="data">Data in Xml format used to save new  or changed data in the database.</param>
        /// <param name="fieldParameters">Optional data field provided in the Neo UI Engine
        /// calls to passes additional data with specific meaning to one or more content sources.</param>
        public override void Load(ObjectContext context, string fieldsRequestedDocument, Guid resultsUid, string data, string fieldParameters)
        {
           if (this.LoadData(context, resultsUid, fieldsRequestedDocument))
            {
                // The writer must exist before the root element is written; InitializeOutput sets
                // it up here, and Save later takes the text out.
                this.InitializeOutput();

                writer.WriteStartElement("PatientResults");

                this.FormatElements();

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
            // Save returns an empty string when neither Load overload has set a writer.
            if (writer == null)
            {
                return "";
            }
            return this.TerminateOutput();
        }

        /// <summary>
        /// Returns the UIDs of the patient's observation orders that match the query specification.
        /// </summary>
        public override List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification, RestrictedPatient restrictedPatientInfo)
        {
            // Navigate from Patient
            if (fromRootObject == "Patient")
            {
                List<Guid> uids = new List<Guid>();

                ObservationOrderFactory ogf = new ObservationOrderFactory(context);
                // With no MaxAllowed term in the query, every matching order is returned.
                int maxAllowed = int.MaxValue;
                if (querySpecification.Contains(maxAllowedQuery))
                {
                    int startIndex = querySpecification.IndexOf(maxAllowedQuery);
                    int lastIndex = -1;
                    // The check is "> 0" rather than ">= 0", so a term at the very start is never
                    // parsed. The constant starts with a space, so callers prefix it anyway.
                    if (startIndex > 0)
                    {
                        startIndex += maxAllowedQuery.Length;
                        lastIndex = querySpecification.IndexOf(' ', startIndex);
                    }
                    // The term must be followed by a space, or the limit is ignored. For example,
                    // " MaxAllowed=5 " gives 5, and a non-numeric value makes int.Parse throw.
                    if (lastIndex > 0)
                    {
                        maxAllowed = int.Parse(querySpecification.Substring(startIndex, lastIndex - startIndex));
                    }
                }

                // Extract the provider lists -
                // Current provider lists are sent in this format:
                //          " CurrentOrderingProviderOnly OrderingProviders=<UidList>"
                // The master provider list format is:
                //          " OrderingProviders=<UidList>"
                // To get the user selected providers from the "OrderingProviders=" list
                // search for the unique part "CurrentOrderingProviderOnly " followed
                // by the container search phrase.
                // Note that the order of these searches is critical. The current
                // provider search must be perfoormed first. If the "OrderingProviders="
                // list is found before "CurrentOrderingProviderOnly " is checked (as
                // happens if the lists are transmitted as "OrderingProviders=<UidList> CurrentOrderingProviderOnly")
                // then the wrong list (the master list of providers)
                // will be used.
                string orderingUids = PrepareUidList(querySpecification, currentOrderingProviderOnly, orderingProviderList);
                // A null list is passed when the list is absent, so the stored query gets null
                // for that filter.
                string approvingUids = PrepareUidList(querySpecification, currentApprovingProviderOnly, approvingProviderList);
                string attachmentUids = PrepareUidList(querySpecification, null, attachmentTypesList);
                string laboratoryUids = PrepareUidList(querySpecification, null, laboratoryList);
                string observationUids = PrepareUidList(querySpecification, null, observationTypesList);

                IEntityObjectList<ObservationOrder> observationOrderList = ogf.FetchEntityList("LoadObservationOrderUidsDesired",
                                     new object[] { "@PatientUid", fromUid, 
                                         "@OrderingProviderUids" , orderingUids, 
                                         "@ApprovingProviderUids", approvingUids,
                                         "@AttachmentTypeUids", attachmentUids,
                                         "@LaboratoryUids", laboratoryUids,
                                         "@ObservationTypeUids", observationUids} );

                // An empty or null fetch result gives an empty list, not null; null is returned
                // only for other root objects.
                if (observationOrderList != null && observationOrderList.Count > 0)
                {
                    if (maxAllowed < observationOrderList.Count)
                    {
                        // Return the maximum number of allowable results.
                        // Return the most recent ones - the list is sorted in descending order
                        // by results date.
                        for (int i = 0; i < maxAllowed; i++)
                        {
                            uids.Add(observationOrderList[i].ObservationOrderUid);
                        }
                    }
                    else
                    {
                        // Return all
                        foreach (ObservationOrder order in observationOrderList)
                        {
                            uids.Add(order.ObservationOrderUid);
                        }
                    }
                }
                return uids;
            }
            return null;
        }
        #endregion

        #region Util

        private ObservationOrder order;
        private const string maxAllowedQuery = " MaxAllowed=";
        /// <summary>
        /// The leading and trailing spaces are part of the match, so the marker is not found inside
        /// other words or UID lists.
        /// </summary>
        private const string currentOrderingProviderOnly = " CurrentOrderingProviderOnly ";
        private const string orderingProviderList = " OrderingProviders=";
        private const string currentApprovingProviderOnly = " CurrentApprovingProviderOnly ";
        private const string approvingProviderList = " ApprovingProviders=";
        private const string attachmentTypesList = " AttachmentTypes=";
        private const string laboratoryList = " Laboratories=";
        private const string observationTypesList = " ObservationTypes=";

        string requestedFields = "";

        /// <summary>
        /// Loads the required order.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="resultsUid">UID for the ObservationOrder object that desired.</param>
        /// <param name="fields">Document element listing the required fields.</param>
        /// <returns>True if the ObservationOrder is found; otherwise false. The return
        /// value of false indicates that the ObservationOrder is no longer present
        /// in the database.</returns>
        bool LoadData(ObjectContext context, Guid resultsUid, string fields)
        {
            // A context already held by the instance is kept; the passed context fills it only
            // when none is set.
            if (objectContext == null)
            {
                objectContext = context;
            }
            if (UseContextObjects)
            {
                // With context objects, the order is read from the local context, not the
                // database, so unsaved changes are seen.
                FetchSpecification fetchSpecification = new FetchSpecification(typeof(ObservationOrder));
                fetchSpecification.Qualifier = Qualifier.Format("ObservationOrderUid={0}", resultsUid);
                this.order = (ObservationOrder)context.GetLocalObject(fetchSpecification);
            }
            else
            {
                ObservationOrderFactory   fac   = new ObservationOrderFactory(context);
                IEntityObjectList<ObservationOrder> _resultsTrackingList = fac.FetchEntityList("LoadResultsTrackingCS",  
                                                                                 new object[] { "@ObservationOrderUid", resultsUid.ToString()});
                if (_resultsTrackingList != null && _resultsTrackingList.Count > 0)
                {
                    this.order = _resultsTrackingList[0];
                }
            }

            if (this.order == null)
            {
                return false;
            }

            this.requestedFields = fields;
            return true;
        }

        /// <summary>
        /// Load requested field and substructure elements into the start element.
        /// </summary>
        protected void FormatElements()
        {
            // Without a field list or an order, nothing is written. The parsed element below is
            // not used further.
            if (string.IsNullOrEmpty(requestedFields) || order == null)
                return;

            XElement element = XElement.Parse(requestedFields);

            if (!string.IsNullOrEmpty(order?.Observation?.Name))
            {
                FormatElement(FieldNames.Description.ToString(), order.Observation.Name);
            }
            if (order.Notes != null && order.Notes.Length > 0)
            {
                FormatElement(FieldNames.Notes.ToString(), order.Notes);
            }
            if (order.OrderDateTime != null)
            {
                FormatDateNode(FieldNames.OrderDate.ToString(), (DateTime)order.OrderDateTime);
            }

            // ResultsLinkedDate is the latest LastModifiedDate among the linked attachment groups.
            // MinValue means none were found, so no element is written.
            DateTime latest = DateTime.MinValue;
            if (order.RelAttachmentGroupObservationOrder != null && order.RelAttachmentGroupObservationOrder.Count > 0)
            {
                for (int i = 0; i < order.RelAttachmentGroupObservationOrder.Count; i++)
                {
                    if (latest.CompareTo(order.RelAttachmentGroupObservationOrder[i].LastModifiedDate) < 0)
                    {
                        latest = order.RelAttachmentGroupObservationOrder[i].LastModifiedDate;
                    }
                }
            }
            if (latest.CompareTo(DateTime.MinValue) > 0)
            {
                FormatDateNode(FieldNames.ResultsLinkedDate.ToString(), latest);
            }

            if (order.VisitProcedure?.Procedure?.ShortDescription != null)
            {
                if (order.VisitProcedure.Procedure.Code != null)
                {
                    FormatElement(FieldNames.RelatedProcedure.ToString(), "(" + order.VisitProcedure.Procedure.Code + ") " + order.VisitProcedure.Procedure.ShortDescription);
                }
                else
                {
                    FormatElement(FieldNames.RelatedProcedure.ToString(), order.VisitProcedure.Procedure.ShortDescription);
                }
            }
            if (order.Laboratory != null && order.Laboratory.Name != null)
            {
                FormatElement(FieldNames.Laboratory.ToString(), order.Laboratory.Name);
            }
            if (order.Observation != null && order.Observation.Name != null)
            {
                FormatElement(FieldNames.Template.ToString(), order.Observation.Name);
            }
            if (order.AttachmentType != null && order.AttachmentType.Name != null)
            {
                FormatElement(FieldNames.AttachmentType.ToString(), order.AttachmentType.Name);
            }

            // ApproveDate is checked through IsDBNullValue before the cast, because a DB null
            // would fail the DateTime cast.
            if (!order.IsDBNullValue("ApproveDate"))
            {
                FormatDateNode(FieldNames.ApprovedDate.ToString(), (DateTime)order.ApproveDate);
            }
            if (order.AbnormalFlagCode != null)
            {
                switch (order.AbnormalFlagCode)
                {
                    case "L":
                        FormatElement(FieldNames.ResultsRating.ToString(), "Low Abnormal");
                        break;
                    case "H":
                        FormatElement(FieldNames.ResultsRating.ToString(), "High Abnormal");
                        break;
                    case "A":
                        FormatElement(FieldNames.ResultsRating.ToString(), "Abnormal");
                        break;
                    case "N":
                        FormatElement(FieldNames.ResultsRating.ToString(), "Normal");
                        break;
                    default:
                        break;
                }
            }
            if (order.ResultDateTime != null)
            {
                FormatDateNode(FieldNames.ResultedDate.ToString(), (DateTime)order.ResultDateTime);
            }
            if (order.ExtractDateTime != null)
            {
                FormatDateNode(FieldNames.CollectedDate.ToString(), (DateTime)order.ExtractDateTime);
            }
            if (order.ReceiveDateTime != null)
            {
                FormatDateNode(FieldNames.ReceivedDate.ToString(), (DateTime)order.ReceiveDateTime);
            }
            if (order.PerformDateTime != null)
            {
                FormatDateNode(FieldNames.PerformedDate.ToString(), (DateTime)order.PerformDateTime);
            }
            ProviderContentSource pcs = new ProviderContentSource();
            pcs.UseContextObjects = UseContextObjects;

            // NestedCall makes the provider source write into this writer under the "Ordering" or
            // "Approving" prefix, not start its own document.
            pcs.NestedCall = true;
            if (order.OrderProviderUid != Guid.Empty)
            {
                pcs.Load(writer, "Ordering", objectContext, requestedFields, order.OrderProviderUid, null, null);
            }
            // The approving provider is written only when a person with a full name is attached,
            // not just when a UID exists.
            if (order.ApproveProvider != null && order.ApproveProvider.Person != null && order.ApproveProvider.Person.FullName != null)
            {
                pcs.Load(writer, "Approving", objectContext, requestedFields, order.ApproveProviderUid, null, null);
            }
            if (order.RelAttachmentGroupObservationOrder != null && order.RelAttachmentGroupObservationOrder.Count > 0)
            {
                AttachmentContentSource acs = new AttachmentContentSource();
                acs.UseContextObjects = UseContextObjects;

                acs.NestedCall = true;
                for (int i = 0; i < order.RelAttachmentGroupObservationOrder.Count; i++)
                {
                    AttachmentGroup group = order.RelAttachmentGroupObservationOrder[i].AttachmentGroup;
                    // This assumes each linked AttachmentGroup has been loaded. A null group would
                    // throw here.
                    for (int j = 0; j < group.AttachmentAttachmentGroup.Count; j++)
                    {
                        acs.Load(writer, "", objectContext, requestedFields, group.AttachmentAttachmentGroup[j].AttachmentUid, null, null);
                    }
                }
            }
            if (order.ObservationValueObservationOrder.Count > 0)
            {
                // Rows follow DisplayOrder, so the List items and the Table rows keep the same
                // order.
                IEntityObjectList<ObservationValue> obsList = order.ObservationValueObservationOrder.GetSortedList("DisplayOrder", SortDirection.Ascending);
                List<List<string>> tableRows = new List<List<string>>();
                foreach (ObservationValue obs in obsList)
                {
                    // Each row alternates label and value, always as 7 pairs, so later code steps
                    // by 2. Empty values become a single space, so no column is left out.
                    List<string> row = new List<string>();
                    row.Add(_fieldName);
                    if (!obs.IsDBNullValue(_fieldName) && obs.Name.Length > 0)
                    {
                        row.Add(obs.Name);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("Value");
                    if (!obs.IsDBNullValue("ObservationValue") && obs.ObservationValue.Length > 0)
                    {
                        row.Add(obs.ObservationValue);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("Units");
                    if (!obs.IsDBNullValue("MeasurementUnits") && obs.MeasurementUnits.Length > 0)
                    {
                        row.Add(obs.MeasurementUnits);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("H / L");
                    // The flag is upper-cased so that "h" and "H" display alike in the H / L
                    // column.
                    if (!obs.IsDBNullValue("AbnormalFlagCode") && obs.AbnormalFlagCode.Length > 0)
                    {
                        row.Add(obs.AbnormalFlagCode.ToUpper());
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("Lower Limit");
                    if (!obs.IsDBNullValue("StringMin") && obs.StringMin.Length > 0)
                    {
                        row.Add(obs.StringMin);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("Upper Limit");
                    if (!obs.IsDBNullValue("StringMax") && obs.StringMax.Length > 0)
                    {
                        row.Add(obs.StringMax);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    row.Add("Notes");
                    if (!obs.IsDBNullValue("Notes") && obs.Notes.Length > 0)
                    {
                        row.Add(obs.Notes);
                    }
                    else
                    {
                        row.Add(" ");
                    }
                    tableRows.Add(row);
                }
                if (tableRows.Count > 0)
                {
                    // Observations holds both forms: a flat List of one Item per row, and a Table
                    // with headers.
                    writer.WriteStartElement(Prefix + FieldNames.Observations.ToString());

                    writer.WriteStartElement("List");
                    foreach (List<string> row in tableRows)
                    {
                        FormatObservationList(row);
                    }
                    writer.WriteEndElement();

                    FormatObservationTable(tableRows);

                    writer.WriteEndElement();
                }
            }
        }

        private void FormatObservationList(List<string> row)
        {
            StringBuilder list = new StringBuilder();

            // This reads pairs as "label:  value" joined by ", ". It relies on the row having an
            // even count.
            for (int i= 0; i < row.Count; i += 2)
            {
                if (list.Length > 0)
                {
                    list.Append(", ");
                }
                list.Append(row[i] + ":  " + row[i + 1]);
            }
            FormatElement(FieldNames.Item.ToString(), list.ToString(), false, false);
        }

        private void FormatObservationTable(List<List<string>> table)
        {
            writer.WriteStartElement("Table");
            // Headers come from the labels of the first row. Every row has the same labels, so any
            // row would do; tableRows is known to be non-empty here.
            List<string> headerRow = table[0];
            List<string> newRow = new List<string>();
            for (int i = 0; i < headerRow.Count; i += 2)
            {
                newRow.Clear();
                newRow.Add(_fieldName);
                newRow.Add(headerRow[i]);
                newRow.Add("Width");
                // Every header gets the fixed width value "20".
                newRow.Add("20");
                FormatElementNoPrefix(FieldNames.Header.ToString(), "", newRow);
            }
            foreach (List<string> row in table)
            {
                writer.WriteStartElement("Row");
                for (int i = 0; i < row.Count; i += 2)
                {
                    // Only the values at odd indexes become columns; the labels appear only in the
                    // headers.
                    FormatElement(FieldNames.Column.ToString(), row[i + 1], false, false);

                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private string PrepareUidList(string querySpecification, string currentOnly, string useList)
        {
            string uids = null;
            // If a "current only" marker is present, the list is the one that follows it (the
            // marker's last space starts the list). The caller's comment explains why the marker
            // is checked first.
            int marker = currentOnly == null ? -1 : querySpecification.IndexOf(currentOnly);
            int listIndex = querySpecification.IndexOf(useList, marker < 0 ? 0 : marker + currentOnly.Length - 1);
            if (listIndex >= 0)
            {
                int startIndex = listIndex + useList.Length;
                // The list ends at the next space, or at the end of the query.
                int endIndex = querySpecification.IndexOf(" ", startIndex);
                uids = querySpecification.Substring(startIndex, (endIndex < 0 ? querySpecification.Length : endIndex) - startIndex);
            }
            return uids;
        }
        #endregion

    }
}
