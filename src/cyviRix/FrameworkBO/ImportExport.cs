using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using Neo.Framework;
using Neo.Core;
using Neo.Core.Util;
using Neo.Core.Qualifiers;
using log4net;
using Framework.Activation;
using cyviRix.Framework;
using cyviRix.Framework.Util;
using cyviRix.Framework.Context;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.Util;

namespace cyviRix.FrameworkBO
{
    public class ImportExport
    {
        #region vars
        protected System.Collections.IList _exportBusinessObjectList; //a list of classes we want to export
        protected bool exportListExclude = false;  //If true, export all businessobjects except the ones in the list above

        protected List<ObjectId> entityObjects;   //a list of all the objects that have already been tagged for export
        protected bool includeSystemObjects = false;

        protected static readonly ILog logger = Logging.MyLogger;
        #endregion

        /// <summary>
        /// Get a list of all the business objects we want to export. By default this list is EMpty and the list of available business objects is initialized later
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="findTableUid"></param>
        private void InitExportBusinessObjectList(ObjectContext objectContext, System.Guid findTableUid)
        {
            Type t = TypeResolver.GetTypeWithPartialName("ListFindTable", true);
            ObjectFactory ofac = new ObjectFactory(objectContext, t);
            IEntityObject findTable = ofac.FindObject(findTableUid);

            if (findTable is null)
                return;

            object exportBusinessObjectListProperty = ((IGeneralObject)findTable).GetProperty("ExportBusinessObjectList");
            if (exportBusinessObjectListProperty is null)
                return;

            string[] defs = ((string)exportBusinessObjectListProperty).Split(';');

            exportListExclude = false;
            _exportBusinessObjectList = new List<string>();
            foreach (string busobj in defs)
            {
                if (busobj == "~")
                {
                    exportListExclude = true;
                }
                else
                {
                    _exportBusinessObjectList.Add(busobj.Trim());
                }
            }
        }

        /// <summary>
        /// Export the child relationship to the document
        /// </summary>
        /// <param name="relation"></param>
        /// <param name="eo"></param>
        /// <param name="em"></param>
        /// <param name="doc"></param>
        protected void ExportRelation(string relation, IEntityObject eo, IEntityMap em, bool parent, XmlDocument doc)
        {
            if (logger.IsDebugEnabled)
                logger.Debug(parent ? "Parent" : "Child relationship " + relation);

            object relProp = ((IGeneralObject)eo).GetProperty(relation);
            if (relProp is IEntityObject)
            {
                ExportBusinessObject((IEntityObject)relProp, doc, parent);
            }
            else if (relProp is System.Collections.IList)
            {
                System.Collections.IList childrenColl = (System.Collections.IList)relProp;
                for (int i = 0; i < childrenColl.Count; i++)
                {
                    IEntityObject childEo = childrenColl[i] as IEntityObject;
                    if (logger.IsDebugEnabled)
                        logger.Debug("Export Relation List for " + childEo.Row.Table.TableName + " (" + i + " out of " + childrenColl.Count + "):  " + childEo.Row[childEo.Row.Table.PrimaryKey[0]]);

                    ExportBusinessObject(childEo, doc, parent);
                }
            }
        }

        protected void ExportRelations(IEntityObject eo, string tableName, IEntityMap em, bool parent, XmlDocument doc)
        {
            foreach (string relation in em.Relations)
            {
                //If this relationship refers to this column, cascade.
                if (String.Compare(relation, "LastModifiedBy", true) != 0 &&
                        !StringLib.BeginsWith("ClinicCenter", relation) &&
                        !StringLib.BeginsWith("Provider", relation))
                {

                    RelationInfo thisRelation = em.GetRelationInfo(relation);
                    if (parent && _exportBusinessObjectList != null && (exportListExclude ? _exportBusinessObjectList.Contains(thisRelation.ParentEntity.TableName) : !_exportBusinessObjectList.Contains(relation) && !_exportBusinessObjectList.Contains("List" + relation) && (relation.Length <= tableName.Length || (!_exportBusinessObjectList.Contains(relation.Substring(0, relation.Length - tableName.Length)) && !_exportBusinessObjectList.Contains("List" + relation.Substring(0, relation.Length - tableName.Length))))))
                    {
                        //don't print this relation
                    }
                    else
                    {
                        if (parent)
                        {
                            if (thisRelation.ChildEntity == em)
                            {
                                //Check if the parent is a view, metadata mapped tables handle this case better, since there aren't constraints
                                //that need parent references
                                if (!thisRelation.ParentEntity.IsView)
                                    ExportRelation(relation, eo, em, parent, doc);
                            }
                            else
                            {
                                if (thisRelation.ChildEntity.PropertyInPrimaryKey(thisRelation.ChildKey) && !thisRelation.ChildEntity.IsView)
                                {
                                    ExportRelation(relation, eo, em, parent, doc);
                                }
                            }
                        }
                        else
                        {
                            //If we are exporting children, only cascade relations will be of interest
                            if (!parent && thisRelation.ParentEntity == em && thisRelation.DeleteRule == System.Data.Rule.Cascade)
                            {
                                ExportRelation(relation, eo, em, parent, doc);
                            }
                        }
                    }
                }
            }
        }

        protected void ExportBusinessObject(IEntityObject eo, XmlDocument doc, bool parentsOnly)
        {
            ObjectId id = new ObjectId(eo);
            if (this.entityObjects.Contains(id))
                return;
            this.entityObjects.Add(id);

            IEntityMap em = eo.EntityMap;
            if (logger.IsDebugEnabled)
                logger.Debug("ExportBusinessObject: " + em.TableName + " " + ((IGeneralObject)eo).GetProperty(em.PrimaryKeyColumns[0]));

            ExportRelations(eo, em.TableName, em, true, doc);

            if (this.includeSystemObjects || !eo.EntityMap.HasColumn("UserDefined") || ((IGeneralObject)eo).GetProperty<short>("UserDefined") == (short)1)
            {
                ImportExportUtil.GenerateXmlForEntityObject(doc, eo);
                HandleSpecialExportBusinessObject(doc, eo, this.includeSystemObjects);
            }

            if (_exportBusinessObjectList != null)
                return;

            //Not interested in the children
            if (!parentsOnly)
                ExportRelations(eo, em.TableName, em, false, doc);
        }

        protected void HandleSpecialExportBusinessObject(XmlDocument doc, IEntityObject eo, bool includeSystemObjects)
        {
            ListFormLayout fl = eo as ListFormLayout;
            if (fl != null)
                this.Export_FormLayout(doc, fl, includeSystemObjects);
        }

        protected void Export_FormLayout(System.Xml.XmlDocument doc, ListFormLayout fl, bool includeSystemObjects)
        {
            if (String.IsNullOrEmpty(fl.Data))
                return;

            XmlDocument layoutXml = new XmlDocument();
            layoutXml.LoadXml(fl.Data);

            //Get the page user defined controls
            XmlElement userDefControlMain = (XmlElement)layoutXml.SelectSingleNode("udc");
            if (userDefControlMain != null)
            {
                Guid id = userDefControlMain.GetAttributeValue("uid", Guid.Empty);
                if (id != Guid.Empty)
                {
                    ListUserDefinedControlGroup userctrl = fl.Context.GetObjectFromTable<ListUserDefinedControlGroup>(id, ObjectContext.LoadRules.PrimaryKey);
                    if ((userctrl != null))
                        this.ExportBusinessObject(userctrl, doc, false);
                }
            }

            //Get all the attached find fields
            XmlNodeList findTextControls = layoutXml.SelectNodes("//Object[contains(@type,'cyviRix.Prm.Client.UI.BaseControls.FindTextControl')]");
            foreach (XmlElement findCtrl in findTextControls)
            {
                XmlElement findTableNameEle = (XmlElement)findCtrl.SelectSingleNode("Property[@name='FindTableName']");
                if (findTableNameEle != null)
                {
                    FetchSpecification fs = new FetchSpecification(typeof(ListFindTable));
                    fs.Qualifier = Qualifier.Format("Id={0}", (findTableNameEle.InnerText));
                    ListFindTable findTable = (ListFindTable)(fl.Context.GetObject(fs, GetObjectsRules.NoRefresh));

                    //could not find the find table, this is probably because the relation is not set up but don't fret,
                    //this wont' really happen unless someone manually creates a form like this
                    if (findTable == null)
                        continue;

                    //Only need to export find tables that are user defined
                    if (findTable.UserDefined != 1)
                        continue;

                    ExportBusinessObject(findTable, doc, true);

                    IEntityMap em;
                    if (findTable.EditBusinessObject != null)
                        em = Neo.Core.ObjectContext.EntityMapFactory.GetMap(findTable.EditBusinessObject);
                    else
                        em = Neo.Core.ObjectContext.EntityMapFactory.GetMap(findTable.BusinessObject);

                    if (em.IsView || em.IsUDFView)
                        continue;

                    fs = new FetchSpecification(em);
                    //Now we need to create the objects that match the find table's returned objects
                    DynamicQualifier dq = new DynamicQualifier();  // get all user defined field values that match the find table
                    if (fs.EntityMap.ObjectType == typeof(ListUserDefinedData))
                    {
                        dq.AppendCondition("FindTableUid", findTable.FindTableUid);
                    }

                    //we only want UD data
                    if (!includeSystemObjects && fs.EntityMap.HasColumn("UserDefined"))
                    {
                        dq.AppendCondition("UserDefined", DynamicQualifier.ComparisonType.GreaterThan, 0);
                    }

                    fs.Qualifier = dq.Qualifer;
                    System.Collections.IList udObjs = fl.Context.GetObjects(fs, false, GetObjectsRules.NoRefresh);
                    foreach (IEntityObject eoU in udObjs)
                    {
                        ExportBusinessObject(eoU, doc, true); ;
                    }
                }
            }
        }

        #region Import
        /// <summary>
        /// For each element in the import XML, create an entity object and set all the attributes
        /// </summary>
        /// <param name="element"></param>
        /// <param name="objectContext"></param>
        protected void ImportEntityObject(XmlElement element, ObjectContext objectContext)
        {
            string eoname = element.Name;
            Type t = TypeResolver.GetTypeWithPartialName(eoname, true);
            Guid uid = new Guid(element.GetAttribute("uid"));
            ObjectFactory objFact = new ObjectFactory(objectContext, t);
            IEntityObject newEo = objFact.FindObject(uid);
            if (newEo is null)
            {
                //Create the new object
                newEo = (IEntityObject)objectContext.CreateObject(t, uid);
            }

            DataTable dt = newEo.Row.Table;
            //go thru each attribute and set the values
            foreach (XmlAttribute att in element.Attributes)
            {
                if (String.Compare(att.Name, "uid", true) != 0 &&
                    String.Compare(att.Name, "tsql", true) != 0)
                {
                    DataColumn dtCol = dt.Columns[att.Name];
                    if (dtCol != null)
                    {
                        if (String.Compare(att.Value, "NULL", true) == 0)
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, DBNull.Value);
                        }
                        else if (dtCol.DataType == typeof(Guid))
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, new Guid(att.Value));
                        }
                        else if (dtCol.DataType == typeof(int))
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, Convert.ToInt32(att.Value));
                        }
                        else if (dtCol.DataType == typeof(bool))
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, Convert.ToBoolean(att.Value));
                        }
                        else if (dtCol.DataType == typeof(DateTime))
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, Convert.ToDateTime(att.Value));
                        }
                        else if (dtCol.DataType == typeof(Byte[]))
                        {
                            ((IGeneralObject)newEo).SetProperty(att.Name, ImportExportUtil.StringToByteArray(att.Value));
                        }
                        else
                        {
                            //#13632, scenario: the property is an XmlProperty that is null in the database.
                            //property gets set to "null" string. issue comes when getting the property and trying to serialize
                            //the xmlproperty to XML as it is just the "null" string and not "<root>null</root>"
                            Type propType = newEo.EntityMap.GetPropertyType(att.Name);
                            if (typeof(XmlProperty).IsAssignableFrom(propType))
                            {
                                //SetProperty must be called before Set is called on the XmlProperty so that the
                                //XmlProperty's RootName is correctly set.
                                XmlProperty xmlProp = ((IGeneralObject)newEo).GetProperty<XmlProperty>(att.Name);
                                xmlProp.Set(att.Value);
                            }
                            else
                            {
                                ((IGeneralObject)newEo).SetProperty(att.Name, att.Value);
                            }
                        }
                    }
                }
            }
        }

        public object Import(DBContext dbContext, string rootName, Guid rootUid, string data)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(data);
            }
            catch (Exception ex)
            {
                throw new ImportExportException("The selected file was not a valid XML file", ex);
            }

            using (ObjectContext objectContext = dbContext.GetObjectContext("ImportExport", true))
            {
                XmlElement root = xmlDoc.FirstChild as XmlElement;
                Guid retRootUid = Guid.Empty;
                if (root is null)
                    throw new ImportExportException("The XML file is not properly formatted for Import");

                if (root.Name != rootName)
                    throw new ImportExportException("This item cannot be imported from this location, the exported occurred from " + root.Name + " and this import is for " + rootName);

                string attribute = root.GetAttribute("uid");
                if (!String.IsNullOrEmpty(attribute))
                {
                    if (new Guid(attribute) != rootUid)
                        throw new ImportExportException("This item cannot be imported from this location, the exported occurred from " + attribute + " and this import is for " + rootUid);
                }
                else
                {
                    throw new ImportExportException("The XML file is not properly formatted for Import, it is missing the type Uid");
                }

                //this will be the uid of the relevant object that the data will be exported for:
                //ListGrid, ListFindTable, or ListFormLayout
                attribute = ((XmlElement)root.LastChild).GetAttribute("uid");
                if (!String.IsNullOrEmpty(attribute))
                {
                    retRootUid = new Guid(attribute);
                }
                else
                {
                    throw new ImportExportException("The XML root attirbute doesn't contain the expected unique identifier " + root.InnerText);
                }

                foreach (XmlElement element in root.ChildNodes)
                {
                    ImportEntityObject(element, objectContext);
                }

                objectContext.SaveChanges(true, 30);

                return retRootUid;
            }
        }
        #endregion

        /// <summary>
        /// Export customizations made to a BO
        /// </summary>
        /// <param name="businessObject">Full type name of business object type.</param>
        /// <param name="uid">The uid of the objects to export/Guid.Empty if we want to export all the business objects of BusinessObject</param>
        /// <param name="rootName">The name attribute of the root.</param>
        /// <param name="rootUid">The uid attribute of the root</param>
        /// <param name="includeSystemObjects">include system defined objects as well</param>
        /// <returns>An Xml formattted string representation of the export.</returns>
        public object Export(DBContext dbContext, string businessObject, Guid uid, string rootName, Guid rootUid, bool includeSystemObjects)
        {
            using (ObjectContext objectContext = dbContext.GetObjectContext("ImportExport", true))
            {
                //Parse out the query
                string query = String.Empty;
                string[] businessObjInfo = businessObject.Split(':');
                if (businessObjInfo.Length == 2)
                {
                    businessObject = businessObjInfo[0];
                    query = businessObjInfo[1];
                }

                EntityMap em = (EntityMap)ObjectContext.EntityMapFactory.GetMap(businessObject);

                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement(rootName);
                root.SetAttribute("uid", rootUid.ToString());
                doc.AppendChild(root);

                this.entityObjects = new List<ObjectId>();
                this.includeSystemObjects = includeSystemObjects;

                //Get the list of business objects to export
                InitExportBusinessObjectList(objectContext, rootUid);

                if (uid == Guid.Empty)
                {
                    FetchSpecification fs = new FetchSpecification(Neo.Core.ObjectContext.EntityMapFactory.GetMap(businessObject));
                    if (!String.IsNullOrEmpty(query))
                    {
                        if (!includeSystemObjects && fs.EntityMap.HasColumn("UserDefined"))
                            fs.Qualifier = Qualifier.Format(query + " AND UserDefined != 0");
                        else
                            fs.Qualifier = Qualifier.Format(query);
                    }
                    else
                    {
                        if (!includeSystemObjects && fs.EntityMap.HasColumn("UserDefined"))
                            fs.Qualifier = Qualifier.Format("UserDefined != 0");
                    }
                    System.Collections.IList eos = objectContext.GetObjects(fs, false, GetObjectsRules.NoRefresh);
                    foreach (IEntityObject eo in eos)
                    {
                        if (logger.IsDebugEnabled)
                            logger.Debug("Starting export: " + businessObject + " " + uid.ToString());
                        ExportBusinessObject(eo, doc, false);
                    }
                }
                else
                {
                    IEntityObject eoReq = (IEntityObject)objectContext.GetObjectFromTable(businessObject, uid, null, ObjectContext.LoadRules.PrimaryKey);
                    if (eoReq is null)
                        throw new ApplicationException("Could not load the object " + businessObject + " with primary key of " + uid.ToString());
                    if (logger.IsDebugEnabled)
                        logger.Debug("Starting export: " + businessObject + " " + uid.ToString());
                    ExportBusinessObject(eoReq, doc, false);
                }

                if (logger.IsDebugEnabled)
                    logger.Debug("Returning document: " + doc.OuterXml);

                return doc.OuterXml;
            }
        }

        /// <summary>
        /// This is just like Export, except we do not want to export the parents/children, just the BO itself
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="uid"></param>
        /// <param name="rootName"></param>
        /// <param name="rootUid"></param>
        /// <param name="includeSystemObjects"></param>
        /// <returns></returns>
        public object ExportGeneric(DBContext dbContext, string businessObject, Guid uid, string rootName, Guid rootUid, bool includeSystemObjects)
        {
            using (ObjectContext objectContext = dbContext.GetObjectContext("ImportExport", true))
            {
                EntityMap em = (EntityMap)ObjectContext.EntityMapFactory.GetMap(businessObject);

                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement(rootName);
                root.SetAttribute("uid", rootUid.ToString());
                doc.AppendChild(root);

                IEntityObject eoReq = (IEntityObject)objectContext.GetObjectFromTable(businessObject, uid, null, ObjectContext.LoadRules.PrimaryKey);
                if (eoReq is null)
                    throw new ApplicationException("Could not load the object " + businessObject + " with primary key of " + uid.ToString());

                ImportExportUtil util = new ImportExportUtil();
                util.ExportGeneric(doc, eoReq, true);

                if (logger.IsDebugEnabled)
                    logger.Debug("Returning document: " + doc.OuterXml);

                return doc.OuterXml;
            }
        }
    }
}
