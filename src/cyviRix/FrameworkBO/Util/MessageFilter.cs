/*
 * Builds database query conditions from an XML filter description and uses them either to fetch a
 * message view or to count messages per urgency. Each public entry point except GetQualifier calls
 * Init first. Init opens an internal object context, records the current user and binds the
 * access-control, filter and product-parameter factories to that context. FilterXmlParser then
 * reads the criteria, and a fixed sequence of Generate methods appends conditions to one
 * DynamicQualifier. Any of those steps may throw FilterSearchException when a permission check
 * rejects the request. Fetched views go into a second object context, counts come back as pivot
 * XML, and Dispose releases both contexts.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

using Neo.Core;
using cyviRix.Prm.BusinessObject;
using Neo.Core.Qualifiers;
using cyviRix.Framework.Xml;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using System.Xml.Linq;

namespace cyviRix.FrameworkBO.Util
{
	/// <summary>
	/// Keeps per-call state in fields that Init sets, so the view, count and qualifier methods
	/// depend on Init having run for the same user before they run.
	/// </summary>
	public class MessageFilter : IDisposable
	{
		/// <summary>
		/// Internal context opened by Init. All three factories are bound to it, and Dispose
		/// releases it.
		/// </summary>
		protected ObjectContext objectContext;
        protected ObjectContext returnObjectContext;  //new PDB context to avoid PK Violation in objectContext (MultiExistenceKeys)
		/// <summary>
		/// User whose uid fills the "me" conditions and the permission lookups. Init or
		/// GetQualifier sets it.
		/// </summary>
		protected Guid currentUserUid;
        /// <summary>
        /// Stays null until Init runs. Every permission check in the Generate methods is skipped
        /// while it is null.
        /// </summary>
        protected AccessControlFactory factoryAccessControl;
        protected ListFilterFactory factoryFilter;
        /// <summary>
        /// Used only to read the product parameter that lists Facility Portal users and groups;
        /// while it is null, that list is empty.
        /// </summary>
        protected ListProductParameterFactory factoryProductParameter;
        #region Constructor

		public MessageFilter()
		{
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Looks up a stored filter by uid and fetches its view. Init runs here first because
        /// factoryFilter is created there. An unknown uid passes null criteria on, which returns a
        /// context without running any fetch.
        /// </summary>
        public ObjectContext GetMessageView(IDBContext dbContext, Guid filterUid, Guid userUid)
        {
            Init(dbContext, userUid);
            ListFilter filter = factoryFilter.FindObject(filterUid);
            // Passes false because Init has already run above.
            return GetMessageViewHelper(dbContext, filter?.Criteria, userUid, false);
        }

        /// <summary>
        /// Takes the filter XML directly instead of a stored filter; the helper runs Init.
        /// </summary>
        public ObjectContext GetMessageViewWithCriteria(IDBContext dbContext, string filterCriteria, Guid userUid)
        {
            return GetMessageViewHelper(dbContext, filterCriteria, userUid, true);
        }

        /// <summary>
        /// Same as GetMessageViewWithCriteria, but the qualifier comes from the Message Center
        /// builder, which also applies the Facility Portal message-type rules.
        /// </summary>
        public ObjectContext GetMessageViewWithCriteriaForMessageCenter(IDBContext dbContext, string filterCriteria, Guid userUid)
        {
            return GetMessageViewHelperForMessageCenter(dbContext, filterCriteria, userUid, true);
        }
        
        /// <summary>
        /// Parses the criteria into a qualifier and sets up a fetch over ViewMessageFilter with the
        /// MessageUser span. It adds the MessageUncomplete join only when the filter asks for
        /// incomplete messages and applies a row cap only when one is given. The results are merged
        /// into a new context. A FilterSearchException from the qualifier builders is not caught
        /// here and reaches the caller.
        /// </summary>
        private ObjectContext GetMessageViewHelper(IDBContext dbContext, string filterCriteria, Guid userUid, bool InitDBContext)
        {
            if (InitDBContext)
            {
                Init(dbContext, userUid);
            }
            if (filterCriteria == null)
            {
                // Null criteria returns a freshly obtained context on which no fetch is run.
                return dbContext.GetObjectContext("GetMessageViewBadFilter", true);
            }

            int maxRows;
            bool incompleteMessagesOnly;
            DynamicQualifier qualifier = GetDynamicQualiferForMessageFilter(filterCriteria, out maxRows, out incompleteMessagesOnly);

            FetchSpecification fs = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(typeof(ViewMessageFilter), true));
            fs.Spans = new string[] { "MessageUser" };
            // The flag is true only when the filter's incomplete radio is set, as returned by
            // GenerateCompleteQualifier.
            if (incompleteMessagesOnly)
            {
                FetchSpecification.FetchSpecificationJoin fsj = new FetchSpecification.FetchSpecificationJoin("MessageUncomplete", null, false);
                fs.Joins = new FetchSpecification.FetchSpecificationJoin[] { fsj };
            }

            // A cap of zero or less leaves FetchLimit untouched, so for example a maxRows of 0
            // fetches every matching row.
            if (maxRows > 0)
            {
                fs.FetchLimit = maxRows;
            }
            fs.Qualifier = qualifier.Qualifer;

            returnObjectContext = dbContext.GetObjectContext("GetMessageView", true);
            // MergeWithPDB merges the fetched rows into this new context rather than into
            // objectContext.
            returnObjectContext.GetObjects(fs, false, GetObjectsRules.MergeWithPDB, -1);
            return returnObjectContext;
        }

        /// <summary>
        /// Follows GetMessageViewHelper step for step; only the qualifier builder differs.
        /// </summary>
        private ObjectContext GetMessageViewHelperForMessageCenter(IDBContext dbContext, string filterCriteria, Guid userUid, bool InitDBContext)
        {
            if (InitDBContext)
            {
                Init(dbContext, userUid);
            }
            if (filterCriteria == null)
            {
                return dbContext.GetObjectContext("GetMessageViewBadFilter", true);
            }

            int maxRows;
            bool incompleteMessagesOnly;
            DynamicQualifier qualifier = GetDynamicQualiferForMessageCenterFilter(filterCriteria, out maxRows, out incompleteMessagesOnly);

            FetchSpecification fs = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(typeof(ViewMessageFilter), true));
            fs.Spans = new string[] { "MessageUser" };
            if (incompleteMessagesOnly)
            {
                FetchSpecification.FetchSpecificationJoin fsj = new FetchSpecification.FetchSpecificationJoin("MessageUncomplete", null, false);
                fs.Joins = new FetchSpecification.FetchSpecificationJoin[] { fsj };
            }

            if (maxRows > 0)
            {
                fs.FetchLimit = maxRows;
            }
            fs.Qualifier = qualifier.Qualifer;

            returnObjectContext = dbContext.GetObjectContext("GetMessageView", true);
            returnObjectContext.GetObjects(fs, false, GetObjectsRules.MergeWithPDB, -1);
            return returnObjectContext;
        }

        /// <summary>
        /// Urgency names become pivot column names. An empty name, or one containing a colon, a
        /// double quote or a closing bracket, is left out of the columns.
        /// </summary>
        private bool UrgencyNameOk(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            if (name.Contains(":")) return false;   // Any of these return false and count not calculated
            if (name.Contains("\"")) return false;
            if (name.Contains("]")) return false;
            return true;
        }

        /// <summary>
        /// Returns XML with a columns element listing the selected urgencies and one filter element
        /// per found filter uid, each holding the pivot rows of counts. Uids with no stored filter
        /// add nothing. When a filter's qualifier fails, an Exception child is added instead of
        /// counts.
        /// </summary>
        public string GetMessageViewCounts(IDBContext dbContext, Guid[] uids, Guid userUid, int maxNumberOfUrgencies)
        {
            Init(dbContext, userUid);

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootElem, elem;
            rootElem = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(rootElem);

            //populate the columns
            XmlElement columnsElem = xmlDoc.CreateElement("columns");
            rootElem.AppendChild(columnsElem);
            IEntityObjectList<ListMessageUrgency> collection = null;
            // Only active urgencies (Inactive false) are considered, and they are sorted by
            // DisplayOrder before the cap is applied.
            collection = new ListMessageUrgencyFactory(objectContext).Find("Inactive={0}", new object[] { false });

            ((IEntityObjectList)collection).Sort("DisplayOrder", SortDirection.Ascending);
            // The requested count is clamped to 1..10 and then to the number of urgencies. For
            // example, 0 or -3 becomes 10 and 15 becomes 10. A request of 4 with 7 urgencies gives
            // 4, and a request of 4 with 2 urgencies gives 2.
            int maxCol = Math.Min(collection.Count, (maxNumberOfUrgencies <= 0) ? 10 : (maxNumberOfUrgencies >= 10) ? 10 : maxNumberOfUrgencies);
            // With no active urgencies, the method returns an empty string before any filter is
            // processed.
            if (collection == null || collection.Count <= 0) return string.Empty;

            // Trailing slots stay null when fewer names pass UrgencyNameOk than maxCol. For
            // example, with maxCol 3 and the second of three names rejected, cols becomes [first,
            // third, null].
            string[] cols = new string[maxCol];
            // i walks every urgency and j counts accepted names, so a rejected name does not use
            // up a column slot. The loop stops once j reaches maxCol.
            for (int i = 0, j = 0; i < collection.Count && j < maxCol; i++)
            {
                ListMessageUrgency urgencyCol = collection[i];
                if (UrgencyNameOk(urgencyCol.Name))
                {
                    elem = xmlDoc.CreateElement("column");
                    elem.SetAttribute("name", urgencyCol.Name);
                    elem.SetAttribute("externalid", urgencyCol.ExternalID);
                    elem.SetAttribute("color", urgencyCol.Color.ToString());
                    elem.SetAttribute("htmlcolor", urgencyCol.HTMLColor.ToString());
                    columnsElem.AppendChild(elem);
                    cols[j++] = urgencyCol.Name;
                }
            }

            //populate the filters
            DynamicQualifier qualifier;

            foreach (Guid uid in uids)
            {
                ListFilter filter = factoryFilter.FindObject(uid);
                if (filter != null)
                {
                    elem = xmlDoc.CreateElement("filter");
                    elem.SetAttribute("name", filter.Name);
                    elem.SetAttribute("uid", uid.ToString());
                    rootElem.AppendChild(elem);

                    int maxRows;
                    bool incompleteMessagesOnly;
                    // Reset for each filter so that a qualifier left over from the previous
                    // iteration is never reused.
                    qualifier = null;

                    try
                    {
                        qualifier = GetDynamicQualiferForMessageFilter(filter.Criteria, out maxRows, out incompleteMessagesOnly);
                    }
                    catch (FilterSearchException ex)
                    {
                        // Only FilterSearchException is caught. The message is attached under this
                        // filter's element, and the loop moves on, so one rejected filter does not
                        // stop the others.
                        XmlElement exceptionElem = xmlDoc.CreateElement("Exception");
                        exceptionElem.SetAttribute("name", uid.ToString());
                        exceptionElem.SetAttribute("exception", ex.Message);
                        elem.AppendChild(exceptionElem);
                        continue;
                    }

                    // The count query takes no span and no fetch limit; maxRows from the filter is
                    // not used here.
                    FetchSpecification fs = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(typeof(ViewMessageFilter), true));
                    fs.Qualifier = qualifier.Qualifer;
                    if (incompleteMessagesOnly)
                    {
                        FetchSpecification.FetchSpecificationJoin fsj = new FetchSpecification.FetchSpecificationJoin("MessageUncomplete", null, false);
                        fs.Joins = new FetchSpecification.FetchSpecificationJoin[] { fsj };
                    }
                    // NoLock is set only on this count fetch, not on the view fetches.
                    fs.NoLock = true;

                    // Pivots the matching rows on MessageUrgency, using cols as column names, and
                    // returns the result as an XML string.
                    string ret = objectContext.DbDataStore.FetchPivotDataSet(fs, "MessageUrgency", cols);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        XmlDocument pivotDoc = new XmlDocument();
                        pivotDoc.LoadXml(ret);
                        // Each row element is rebuilt in xmlDoc with the same name and attributes,
                        // because XmlDocument does not accept appending a node that belongs to
                        // another document.
                        foreach (XmlElement row in pivotDoc.FirstChild.ChildNodes)
                        {
                            XmlElement newElem = xmlDoc.CreateElement(row.Name);

                            foreach (XmlAttribute attr in row.Attributes)
                            {
                                newElem.SetAttribute(attr.Name, attr.Value);
                            }

                            elem.AppendChild(newElem);
                        }
                    }
                }
            }
            return xmlDoc.OuterXml.ToString();
        }
        
		/// <summary>
		/// Builds a qualifier without calling Init; only currentUserUid is set. On a fresh instance
		/// the access-control factory is null, so no permission checks run, and maxRows and the
		/// incomplete flag are discarded.
		/// </summary>
		public Qualifier GetQualifier(string criteria, Guid currentUserUid)
		{
			this.currentUserUid = currentUserUid;
			int maxRows;
            bool incompleteMessagesOnly;
			DynamicQualifier qualifier = GetDynamicQualiferForMessageFilter(criteria, out maxRows, out incompleteMessagesOnly);
			return qualifier.Qualifer;
		}
		#endregion

		#region Protected Function
        /// <summary>
        /// Opens the internal context, binds the factories to it and runs the LoadMessageCenter
        /// fetch with the user uid into that same context before any factory lookups.
        /// </summary>
        protected void Init(IDBContext dbContext, Guid userUid)
        {
            objectContext = dbContext.GetObjectContext("GetMessageView_Internal", true);
            currentUserUid = userUid;
            factoryAccessControl = new AccessControlFactory(objectContext);
            factoryFilter = new ListFilterFactory(objectContext);
            factoryProductParameter = new ListProductParameterFactory(objectContext);
            objectContext.FetchEntityList("LoadMessageCenter", new object[] { "@userUid", userUid });
        }

        /// <summary>
        /// Appends conditions in a fixed order, each Generate step reading its own Control element.
        /// The created-by step must run before the assigned-to step, because its hasCreatedBy
        /// result decides whether the assigned-to step adds the current-user ACL condition.
        /// </summary>
        protected DynamicQualifier GetDynamicQualiferForMessageFilter(string filterCriteria, out int maxRows, out bool incompleteMessagesOnly)
		{
			FilterXmlParser parser = new FilterXmlParser(filterCriteria);

			// get the maximum number of rows to return
			maxRows = parser.GetMaxRows();

			DynamicQualifier qualifier = new DynamicQualifier();
			// BY
			bool hasCreatedBy;
			GenerateCreatedByQualifier(parser, qualifier, out hasCreatedBy);
			// ASSIGNED TO
			GenerateAssignToQualifier(parser, qualifier, hasCreatedBy);
			// SENT ON
			parser.GenerateTimespanQualifier(qualifier, "_timespanDate", "CreatedDate");
            // COMPLETED ON
            parser.GenerateTimespanQualifier(qualifier, "timeCompletedOn", "DateCompleted");
            // PATIENT MRN
            parser.GenerateFindQualifier(qualifier, "PatientUid", "_findTextPatient");
			// URGENCY
			parser.GenerateFindQualifier(qualifier, "MessageUrgencyUid", "_findTextMessageUrgency");
			// TYPE
			parser.GenerateFindQualifier(qualifier, "MessageTypeUid", "_findTextMessageType");
			// SUBTYPE
			parser.GenerateFindQualifier(qualifier, "MessageSubTypeUid", "_findTextMessageSubType");
			// Unread Messages
			GenerateUnreadQualifier(parser, qualifier);
			// Due x Days or less
			GenerateDueDaysQualifier(parser, qualifier);
			// IS COMPLETED
			incompleteMessagesOnly = GenerateCompleteQualifier(parser, qualifier);
            // Date Based Filtering
            GenerateDateCreatedQualifier(parser, qualifier);
			//Strike out
			GenerateStrikeOutQualifier(parser, qualifier) ;
            // Date Completed Filtering
            GenerateDateCompletedQualifier(parser, qualifier);

			return qualifier;
        }

        /// <summary>
        /// Settles the message-type condition first under the Facility Portal rules and then runs
        /// the same steps as the standard builder, except the type step. The Facility Portal
        /// decision and the routing list are also passed to the assigned-to step.
        /// </summary>
        protected DynamicQualifier GetDynamicQualiferForMessageCenterFilter(string filterCriteria, out int maxRows, out bool incompleteMessagesOnly)
        {
            FilterXmlParser parser = new FilterXmlParser(filterCriteria);
            DynamicQualifier qualifier = new DynamicQualifier();

            // The routing list is built once here and reused both for the current-user check and
            // for each assignee check.
            var messageRoutingUsersUsersGuids = GetFacilityPortalUsersAndUserGroups().ToList();

            ////Check for Facility Portal Message Type
            int numMessageTypes;
            var hasFacilityPortalMsgType = HasFacilityPortalMessageType(parser, out numMessageTypes);
            // This branch is taken when the selected types include the Facility Portal type or
            // when no type is selected.
            if (hasFacilityPortalMsgType || numMessageTypes == 0)
            {
                if (CanSeeFacilityPortalMessages(currentUserUid, messageRoutingUsersUsersGuids))
                {
                    parser.GenerateFindQualifier(qualifier, "MessageTypeUid", "_findTextMessageType"); // just to separate out Facility Portal. Regular audience cannot see FP msgs
                }
                else
                {
                    // Inside this branch a single selected type must be the Facility Portal type
                    // itself, so asking for only that type without access is an error.
                    if (numMessageTypes == 1)
                    {
                        throw new FilterSearchException("You do not have permission to see Facility Portal messages.");
                    }
                    else if (numMessageTypes == 0)
                    {
                        // No type selected: every type except Facility Portal is allowed.
                        qualifier.AppendCondition("MessageTypeUid", DynamicQualifier.ComparisonType.NotEqualTo, SystemGuid.FacilityPortalMessageType);
                    }
                    else
                    {
                        // Several types selected: the Facility Portal type is dropped and the rest
                        // are kept. For example, "A;FP;B" becomes IN (A, B). If nothing remains,
                        // such as with "FP;FP", the query falls back to excluding the Facility
                        // Portal type.
                        var guids = GetMessageTypeUidsExcept(parser, SystemGuid.FacilityPortalMessageType);
                        if (guids != null && guids.Length > 0)
                        {
                            qualifier.AppendInCondition("MessageTypeUid", guids);
                        }
                        else
                        {
                            qualifier.AppendCondition("MessageTypeUid", DynamicQualifier.ComparisonType.NotEqualTo, SystemGuid.FacilityPortalMessageType);
                        }
                    }
                }
            }
            else
            {
                // The selected types contain no Facility Portal type, so the ordinary type
                // condition is used.
                parser.GenerateFindQualifier(qualifier, "MessageTypeUid", "_findTextMessageType"); // Type isn't FP so it's not important
            }

            // get the maximum number of rows to return
            maxRows = parser.GetMaxRows();
            // BY
            bool hasCreatedBy;
            GenerateCreatedByQualifier(parser, qualifier, out hasCreatedBy);
            // ASSIGNED TO
            GenerateAssignToQualifier(parser, qualifier, hasCreatedBy, (hasFacilityPortalMsgType || numMessageTypes == 0), messageRoutingUsersUsersGuids);
            // SENT ON
            parser.GenerateTimespanQualifier(qualifier, "_timespanDate", "CreatedDate");
            // COMPLETED ON
            parser.GenerateTimespanQualifier(qualifier, "timeCompletedOn", "DateCompleted");
            // PATIENT MRN
            parser.GenerateFindQualifier(qualifier, "PatientUid", "_findTextPatient");
            // URGENCY
            parser.GenerateFindQualifier(qualifier, "MessageUrgencyUid", "_findTextMessageUrgency");
            // SUBTYPE
            parser.GenerateFindQualifier(qualifier, "MessageSubTypeUid", "_findTextMessageSubType");
            // Unread Messages
            GenerateUnreadQualifier(parser, qualifier);
            // Due x Days or less
            GenerateDueDaysQualifier(parser, qualifier);
            // IS COMPLETED
            incompleteMessagesOnly = GenerateCompleteQualifier(parser, qualifier);
            // Date Based Filtering
            GenerateDateCreatedQualifier(parser, qualifier);
            //Strike out
            GenerateStrikeOutQualifier(parser, qualifier);
            // Date Completed Filtering
            GenerateDateCompletedQualifier(parser, qualifier);

            return qualifier;
        }
        #endregion

        #region Private Functions

        // strike out
        protected void GenerateStrikeOutQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            // When the checkbox is present, its value is matched exactly, so an unchecked box
            // limits results to messages with StrikeOut false. A missing or non-boolean Value
            // makes Convert.ToBoolean throw FormatException.
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_checkBoxStrikeOut\"]");
            if (element == null)
                return;

            // get the guid to find
            bool strikeOutOnly = Convert.ToBoolean((element.GetAttribute("Value")));
            qualifier.AppendCondition("StrikeOut", DynamicQualifier.ComparisonType.EqualTo, strikeOutOnly);
        }

        //DateCreated (not visible to user)
        protected void GenerateDateCreatedQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            // The description attribute holds escaped timespan XML. It is unescaped and parsed,
            // and TimespanCalculator then supplies optional start and end dates.
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_timespanDate\"]");

            if (element == null)
                return;

            string xml = element.GetAttribute("description");
            if (string.IsNullOrEmpty(xml))
                return;
            xml = XmlLib.Unescape(xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            TimespanCalculator calc = new TimespanCalculator(doc);
            DateTime? d;

            d = calc.StartDate;
            if (d.HasValue)
            {
                // The start bound is inclusive.
                qualifier.AppendCondition("CreatedDate",
                    DynamicQualifier.ComparisonType.GreaterThanOrEqualTo, d.Value);
            }

            d = calc.EndDate;
            if (d.HasValue)
            {
                // The end bound is exclusive, unlike the DateCompleted end below.
                qualifier.AppendCondition("CreatedDate",
                    DynamicQualifier.ComparisonType.LessThan, d.Value);
            }
        }

        /// <summary>
        /// Same steps as the created-date filter, but both DateCompleted bounds are inclusive.
        /// </summary>
        protected void GenerateDateCompletedQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"timeCompletedOn\"]");

            if (element == null)
                return;

            string xml = element.GetAttribute("description");
            if (string.IsNullOrEmpty(xml))
                return;

            xml = XmlLib.Unescape(xml);


            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            TimespanCalculator calc = new TimespanCalculator(doc);
            DateTime? d;

            d = calc.StartDate;
            if (d.HasValue)
            {
                qualifier.AppendCondition("DateCompleted", DynamicQualifier.ComparisonType.GreaterThanOrEqualTo, d.Value);
            }

            d = calc.EndDate;
            if (d.HasValue)
            {
                qualifier.AppendCondition("DateCompleted", DynamicQualifier.ComparisonType.LessThanOrEqualTo, d.Value);
            }
        }

        // created by
        protected void GenerateCreatedByQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier, out bool hasCreatedBy)
        {
            // Either the "created by me" radio or a list of users sets the condition. The radio
            // needs bit 2 in the current user's message security mask. Each listed user needs bit
            // 4 or bit 64; users without it are dropped silently, and the method throws only when
            // all of them are dropped.
            hasCreatedBy = false;

            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"radioCreatedByMe\"]");
            if (element != null && (Convert.ToBoolean(element.GetAttribute("Value"))))
            {
                if (factoryAccessControl != null)
                {
                    var rec = factoryAccessControl.FindFirst("SecurityUid = {0} AND ParentObjectUid = {1} AND Permission > 0",
                        new object[] { SystemGuid.MessageSecurityUid, currentUserUid });

                    // For example, a mask of 6 includes bit 2 and passes, while a mask of 4 fails
                    // and throws.
                    if (rec == null || (rec.SecurityMask.MaskValue & 2) == 0)
                    {
                        throw new FilterSearchException("You do not have permission to see messages created by you.");
                    }
                }
                // get the currentuid for CreatedByMe flag
                qualifier.AppendCondition("CreatedByUid", currentUserUid);
                hasCreatedBy = true;
                return;
            }

            // Reached when the radio is absent or false; the created-by find control supplies
            // semicolon-separated uids in its Guid attribute.
            element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_findTextCreatedBy\"]");
            string guidValue = element.GetAttribute("Guid");
            if (!string.IsNullOrEmpty(guidValue))
            {
                List<Guid> guidCreatedByList = new List<Guid>();
                // split for multiple guid entries
                string[] entries = guidValue.Split(new char[] { ';' });
                foreach (string s in entries)
                {
                    if (factoryAccessControl != null)
                    {
                        var rec = factoryAccessControl.FindFirst("SecurityUid = {0} AND ParentObjectUid = {1} AND Permission > 0",
                            new object[] { SystemGuid.MessageSecurityUid, s });

                        // 4 + 64 is 68, so for example a mask of 64 passes while a mask of 2 fails
                        // and the user is skipped.
                        if (rec == null || (rec.SecurityMask.MaskValue & (4 + 64)) == 0)
                        {
                            continue;
                        }
                    }

                    guidCreatedByList.Add(new Guid(s));
                }

                if (guidCreatedByList.Count == 0)
                {
                    throw new FilterSearchException("You do not have permission to see messages created by any of the selected users.");
                }

                qualifier.AppendInCondition("CreatedByUid", guidCreatedByList.ToArray());
                hasCreatedBy = true;
            }
        }

        // message assigned to
        protected void GenerateAssignToQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier, bool hasCreatedBy, 
                                                bool hasFacilityPortalMsgType=false, List<Guid> msgRoutingGuidList=null)
        {
            // The "assigned to me" radio needs bit 4 or bit 64 for the current user and matches
            // the user uid on MessageUserMessage.
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"radioAssignedMe\"]");
            if (element != null && (Convert.ToBoolean(element.GetAttribute("Value"))))
            {
                if (factoryAccessControl != null)
                {
                    var rec = factoryAccessControl.FindFirst("SecurityUid = {0} AND ParentObjectUid = {1} AND Permission > 0",
                        new object[] { SystemGuid.MessageSecurityUid, currentUserUid });

                    if (rec == null || (rec.SecurityMask.MaskValue & (4+64)) == 0)
                    {
                        throw new FilterSearchException("You do not have permission to see messages assigned to you.");
                    }
                }

                qualifier.AppendCondition("MessageUserMessage.UserUid", currentUserUid);
                return;
            }

            string[] guidAssignToValues = null;
            string[] guidAssignToForeignKeyIndexs = null;
            List<System.Guid> userGuids = new List<System.Guid>();
            List<System.Guid> userGroupGuids = new List<System.Guid>();

            ////Check Assigned To
            element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_findTextAssignedTo\"]");
            
            string stringValue = element.GetAttribute("Guid");
            if (!string.IsNullOrEmpty(stringValue))
            {
                guidAssignToValues = stringValue.Split(new char[] { ';' });
                guidAssignToForeignKeyIndexs = element.GetAttribute("ForeignKeyIndex").Split(new char[] { ';' });
            }

            // Guid and ForeignKeyIndex lists are paired by position, so they must have the same
            // length. If they are missing or their lengths differ, the list is ignored and the
            // else branch runs.
            if (guidAssignToValues != null && guidAssignToForeignKeyIndexs != null
                && guidAssignToValues.Length == guidAssignToForeignKeyIndexs.Length)
            {

                for (int i = 0; i < guidAssignToValues.Length; i++)
                {
                    // The Everyone uid bypasses the permission check and is always treated as a
                    // group. The comparison is an exact string match against
                    // SystemGuid.Everyone.ToString().
                    if (guidAssignToValues[i] == SystemGuid.Everyone.ToString())
                    {
                        userGroupGuids.Add(new Guid(guidAssignToValues[i]));
                        continue;
                    }

                    bool checkPermission = (factoryAccessControl != null);

                    // pass the permission check below only if both fp message type and user uid are on fp msg routing list
                    if (hasFacilityPortalMsgType)
                    {
                        // When the Facility Portal type applies, assignees on the routing list
                        // skip the permission check. For example, a routed user with a mask of 0
                        // is still kept, while an unrouted user with a mask of 0 is skipped.
                        checkPermission = !CanSeeFacilityPortalMessages(new Guid(guidAssignToValues[i]), msgRoutingGuidList) 
                                            && (factoryAccessControl != null);
                    }

                    // check permission
                    if (checkPermission)
                    {
                        var rec = factoryAccessControl.FindFirst("SecurityUid = {0} AND ParentObjectUid = {1} AND Permission > 0",
                                new object[] { SystemGuid.MessageSecurityUid, guidAssignToValues[i] });

                        if (rec == null || (rec.SecurityMask.MaskValue & (4 + 64)) == 0)
                        {
                            continue;
                        }
                    }

                    // sort out the user and user group
                    if (guidAssignToForeignKeyIndexs[i] == "1")
                    {
                        userGuids.Add(new Guid(guidAssignToValues[i]));
                    }
                    else
                    {
                        userGroupGuids.Add(new Guid(guidAssignToValues[i]));
                    }


                }

                // Thrown only when every selected assignee was dropped by the checks above.
                if (userGuids.Count == 0 && userGroupGuids.Count == 0)
                {
                    throw new FilterSearchException("You do not have permission to see messages assigned to any of the selected users/groups.");
                }

                // add the qualifier
                qualifier.BeginGroupCondition(DynamicQualifier.ConjunctorType.Or);
                if (userGuids.Count > 0)
                    qualifier.AppendInCondition("MessageUserMessage.UserUid", userGuids.ToArray());
                if (userGroupGuids.Count > 0)
                    qualifier.AppendInCondition("MessageUserMessage.UserGroupUid", userGroupGuids.ToArray());
                qualifier.EndGroupCondition();
            }
            else
            {
                // get the messages for the current user
                if (!hasCreatedBy)
                    qualifier.AppendCondition("ViewMessageFilterACL.UserUid", DynamicQualifier.ComparisonType.EqualTo, currentUserUid);
            }
        }

        // unread messages
        protected void GenerateUnreadQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            // Unread means LastReadByUid is the empty guid. An unchecked box adds nothing.
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"checkUnreadMessages\"]");
            if (element == null)
                return;

            bool showUnread = Convert.ToBoolean(element.GetAttribute("Value"));
            if (showUnread)
                qualifier.AppendCondition("LastReadByUid", Guid.Empty);
        }
        
        // due days
        protected void GenerateDueDaysQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            //get the due days check box
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_checkBoxDueDays\"]");
            if (element == null)
                return;
            if (Convert.ToBoolean(element.GetAttribute("Value")) == false)
                return;

            // get the days value
            element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_spinnerDueDays\"]");
            if (element == null)
                return;
            // For example, today the 10th with a spinner value of 3 gives the 14th at midnight,
            // and minus 1 ms gives the 13th at 23:59:59.999. The result is messages due by the end
            // of day 3 or with no due date.
            DateTime now = DateTime.Today;
            now = now.AddDays(Convert.ToInt32(element.GetAttribute("Value")));
            now = now.AddDays(1);
            DateTime now2 = now.AddMilliseconds(-1);

            //add qualifier
            qualifier.BeginGroupCondition(DynamicQualifier.ConjunctorType.Or);
                qualifier.AppendCondition("DateToBeCompleted", DynamicQualifier.ComparisonType.EqualTo, null);
                qualifier.AppendCondition("DateToBeCompleted", DynamicQualifier.ComparisonType.LessThanOrEqualTo, now2);
            qualifier.EndGroupCondition();
        }

        // completed/incomplete messages
        protected bool GenerateCompleteQualifier(FilterXmlParser xmlParser, DynamicQualifier qualifier)
        {
            // The complete radio requires DateCompleted to be set. The method returns true only
            // when the incomplete radio is set, and that makes callers add the MessageUncomplete
            // join.
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_radioComplete\"]");
            if (element != null)
            {
                if (Convert.ToBoolean(element.GetAttribute("Value")))
                {
                    qualifier.AppendCondition("DateCompleted", DynamicQualifier.ComparisonType.NotEqualTo, null);
                }
            }

            element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_radioIncomplete\"]");
            if (element != null)
            {
                if (Convert.ToBoolean(element.GetAttribute("Value")))
                {
                    qualifier.AppendCondition("DateCompleted", null);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if msg includes FacilityPortal msg type
        /// </summary>
        /// <param name="xmlParser"></param>
        /// <param name="numMessageTypes"></param>
        /// <returns></returns>
        private bool HasFacilityPortalMessageType(FilterXmlParser xmlParser, out int numMessageTypes)
        {
            // The count is the number of semicolons plus one, so "a;b;c" gives 3, and a missing or
            // empty Guid attribute gives 0. Presence is a substring search on the lowercased value
            // against Guid.ToString(), which is lowercase.
            numMessageTypes = 0;
            bool hasFacilityPortalMessageType = false;
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_findTextMessageType\"]");

            if (element != null && element.HasAttribute("Guid"))
            {
                string stringValues = element.GetAttribute("Guid");
                hasFacilityPortalMessageType = !string.IsNullOrEmpty(stringValues) &&
                        (stringValues.ToLower().IndexOf(SystemGuid.FacilityPortalMessageType.ToString()) >= 0);

                if (!string.IsNullOrEmpty(stringValues))
                {
                    numMessageTypes = stringValues.Count(x => x == ';') + 1;
                }
                else
                {
                    numMessageTypes = 0;
                }
            }

            return hasFacilityPortalMessageType;
        }

        /// <summary>
        /// Get list of other msg type guids
        /// </summary>
        /// <param name="xmlParser"></param>
        /// <param name="unwantedGuid"></param>
        /// <returns></returns>
        private string[] GetMessageTypeUidsExcept(FilterXmlParser xmlParser, Guid unwantedGuid)
        {
            // Returns null instead of an empty array when no entries remain, and callers check for
            // both cases.
            string[] guidMsgType = null;
            XmlElement element = (XmlElement)xmlParser.XmlFilterCriteria.SelectSingleNode("//Control[@Name=\"_findTextMessageType\"]");

            if (element != null && element.HasAttribute("Guid"))
            {
                string stringValues = element.GetAttribute("Guid");
                if (!string.IsNullOrEmpty(stringValues))
                {
                    var guidMsgTypeArray = stringValues.Split(new[] { ';' });
                    if (guidMsgTypeArray?.Length > 0)
                    {
                        var guidMsgTypeList = guidMsgTypeArray.ToList();
                        // Entries matching the unwanted Guid are removed regardless of letter case.
                        guidMsgTypeList.RemoveAll(g => string.Equals(g, unwantedGuid.ToString(), StringComparison.OrdinalIgnoreCase));

                        guidMsgType = guidMsgTypeList.Any() ? guidMsgTypeList.ToArray() : null;
                    }
                }
            }

            return guidMsgType;
        }

        /// <summary>
        /// check if current user can see FP msgs (overloaded with user guid)
        /// </summary>
        /// <param name="userUid"></param>
        /// <returns></returns>
        private bool CanSeeFacilityPortalMessages(Guid userUid)
        {
            var msgRoutingUserGuids = GetFacilityPortalUsersAndUserGroups().ToList();
            return CanSeeFacilityPortalMessages(userUid, msgRoutingUserGuids);
        }

        /// <summary>
        /// check if current user can see FP msgs (overloaded with msgRoutingGuid list)
        /// </summary>
        /// <param name="userUid"></param>
        /// <param name="msgRoutingGuidList"></param>
        /// <returns></returns>
        private bool CanSeeFacilityPortalMessages(Guid userUid, List<Guid> msgRoutingGuidList)
        {
            // A null routing list gives false.
            return msgRoutingGuidList?.Contains(userUid) ?? false;
        }

        /// <summary>
        /// Return enumerable list of users and user group guids that can see FP messages
        /// </summary>
        /// <returns></returns>
        private IEnumerable<Guid> GetFacilityPortalUsersAndUserGroups()
        {
            string xmlValue = string.Empty;
            // Before Init the factory is null, which makes this an empty list. A missing parameter
            // or empty XML value also gives an empty list.
            ListProductParameter productParameterForFacilityPortal = factoryProductParameter?.FindObject(SystemGuid.ProductParameter_FacilityPortal_UserAndUserGroup);

            if (productParameterForFacilityPortal == null ||
                productParameterForFacilityPortal.XMLValue == null ||
                productParameterForFacilityPortal.XMLValue == string.Empty)
            {
                return new List<Guid>();
            }

            xmlValue = productParameterForFacilityPortal.XMLValue;
            XDocument xDocument = XDocument.Parse(xmlValue);

            Guid id = Guid.Empty;

            // Takes the first Uid descendant of each Entry and keeps it only if it parses to a
            // non-empty guid. The query is deferred, and the shared id variable works because each
            // where sets it just before select reads it.
            var userUids = from entry in xDocument.Descendants("Entry")
                           select new { entry, guidElement = entry.Descendants("Uid").FirstOrDefault() }
                           into a
                           where Guid.TryParse(a.guidElement?.Value, out id) && id != Guid.Empty
                           select id;

            return userUids;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases both contexts and nulls the fields, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (objectContext != null)
            {
                objectContext.Dispose();
                objectContext = null;
            }

            if (returnObjectContext != null)
            {
                returnObjectContext.Dispose();
                returnObjectContext = null;
            }
        }
        #endregion

    }
}
