/*
 * Builds the XML snapshot that SecurityAccessControl parses. GetSAC loads the user's access
 * control rows through LoadAccessControlServer and materialises them in a fresh object context. It
 * then writes a root element carrying the user's uid and name. Under it come four sections:
 * accesscontrol rows, find tables, security ids and security groups. Ids are lowercased here
 * because the reader lowercases its lookup keys.
 */
using System;
using System.Xml;

using Neo.Core;

using cyviRix.Framework;
using cyviRix.Framework.Xml;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;
using cyviRix.Framework.NeoWrapper;

using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO
{
	/// <summary>
	///   Builds the security access control document for a user.
	/// </summary>
	public class SecurityAccessControlLoader
	{
        /// <summary> Gets a Security Access Control document </summary>
        /// <param name="dbContext"> Database Context. </param>
        /// <param name="userUid"> User identifier. </param>
        /// <param name="login"> The login bool determines whether the list returned is for login or
        ///  for regular functions.. </param>
        /// <returns> The security access control list in XML format</returns>
		public string GetSAC(IDBContext dbContext, Guid userUid, bool login, bool identityVerified = false)
		{
            XmlDocument doc = new XmlDocument();
            LoadAccessControl loadAccessControl = new LoadAccessControl();
            // Both the login and identityVerified flags go to the server load, and they decide
            // which rows come back. The serializer and the object context are disposed when the
            // block ends.
            using (PrmDataSetSerializer prmDataSetSerializer = loadAccessControl.LoadAccessControlServer(dbContext, userUid, login, identityVerified))
			using (ObjectContext objectContext = dbContext.GetObjectContext("GetSAC", true))
			{
				IEntityObjectList<AccessControl> accessControlList = (IEntityObjectList<AccessControl>)prmDataSetSerializer.LoadIntoObjectStore(objectContext, false, false);

				// With IgnoreErrors, a missing person gives an empty UserName, which the reader
				// reports as "unknown".
				Person person = objectContext.GetObjectFromTable<Person>(userUid, ObjectContext.LoadRules.IgnoreErrors);

				doc = new XmlDocument();
				XmlElement root = doc.CreateElement("securityaccesscontrol");
				root.SetAttribute("UserUid", userUid.ToString());
				root.SetAttribute("UserName", person != null ? person.Name : string.Empty);
				doc.AppendChild(root);

				XmlElement xmlAccessControl = doc.CreateElement("accesscontrol");
				root.AppendChild(xmlAccessControl);

				// Each row keeps its parent and object uids so that both GetPermission overloads
				// can match on them.
				foreach (AccessControl accessControl in accessControlList)
				{
					XmlElement xmlAc = doc.CreateElement("ac");
					xmlAc.SetAttribute("SecurityUid", accessControl.SecurityUid.ToString());
					xmlAc.SetAttribute("ParentObjectUid", accessControl.ParentObjectUid.ToString());
					xmlAc.SetAttribute("ObjectUid", accessControl.ObjectUid.ToString());
					xmlAc.SetAttribute("ObjectName", accessControl.ObjectName);
					xmlAc.SetAttribute("Permission", accessControl.Permission.ToString());
					xmlAccessControl.AppendChild(xmlAc);
				}

				XmlElement xmlFindTable = doc.CreateElement("findtable");
				root.AppendChild(xmlFindTable);

				IEntityObjectList<ListFindTable> findTables = new ListFindTableFactory(objectContext).FindAllObjects();

				foreach (ListFindTable findTable in findTables)
				{
					// Entries with no Id are skipped because they cannot be looked up by id.
					if (!string.IsNullOrEmpty(findTable.Id))
					{
						XmlElement ftable = doc.CreateElement("ft");
						ftable.SetAttribute("FindTableUid", findTable.FindTableUid.ToString());
						ftable.SetAttribute("Id", findTable.Id.ToLower());
						ftable.SetAttribute("Name", findTable.Name);
						xmlFindTable.AppendChild(ftable);
					}
				}

				XmlElement xmlSecurity = doc.CreateElement("security");
				root.AppendChild(xmlSecurity);

				IEntityObjectList<ListSecurity> securities = new ListSecurityFactory(objectContext).FindAllObjects();

				foreach (ListSecurity security in securities)
				{
					if (!string.IsNullOrEmpty(security.Id))
					{
						XmlElement xSecurity = doc.CreateElement("s");
						xSecurity.SetAttribute("SecurityUid", security.SecurityUid.ToString());
						xSecurity.SetAttribute("Id", security.Id.ToLower());
						xSecurity.SetAttribute("Name", security.Name);
						xmlSecurity.AppendChild(xSecurity);
					}
				}

				XmlElement xmlSecurityGroup = doc.CreateElement("securitygroup");
				root.AppendChild(xmlSecurityGroup);

				IEntityObjectList<ListSecurityGroup> securityGroups = new ListSecurityGroupFactory(objectContext).FindAllObjects();


				// Groups are written without an Id filter, since they are found by Uid; Permission
				// is stored as the raw mask integer.
				foreach (ListSecurityGroup securityGroup in securityGroups)
				{
					XmlElement xsg = doc.CreateElement("sg");
					xsg.SetAttribute("Uid", securityGroup.SecurityGroupUid.ToString());
					xsg.SetAttribute("Name", securityGroup.Name);
					xsg.SetAttribute("Permission", securityGroup.Permission.Mask.ToString());
					xmlSecurityGroup.AppendChild(xsg);
				}
			}

			// The string is built after the using blocks end, from elements that were already
			// appended.
			return doc.OuterXml;
		}
	}
}
