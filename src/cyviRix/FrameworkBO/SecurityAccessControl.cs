/*
 * Answers permission questions from an XML snapshot of one user's security settings, as built by
 * SecurityAccessControlLoader.GetSAC. The constructor parses the document once, and every query
 * runs an absolute XPath against it. String ids are resolved to uids through the security and
 * findtable sections. Uids are then looked up in the accesscontrol and securitygroup sections to
 * build a SecurityMask. A missing row gives a mask of 0 in GetPermission(Guid) and
 * GetSecurityGroupMask, while an unknown find table id throws. The Validate methods add user
 * feedback on top: message boxes, audit records or an AccessDenied exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using Neo.Core;

using cyviRix.Framework;
using cyviRix.Framework.Xml;
using cyviRix.Framework.Audit;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Security;

using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.Interfaces;

using cyviRix.FrameworkBO.Interfaces;

namespace cyviRix.FrameworkBO
{
	public class SecurityAccessControl : ISecurityAccessControl
	{
		/// <summary>
		/// Read from the root's UserUid attribute, falling back to Guid.Empty, and passed to
		/// WriteAuditServer when a denial is audited through a DBContext.
		/// </summary>
		protected Guid userUid;
		/// <summary>
		/// Read from the root's UserName attribute; an empty value is written as "unknown" in audit
		/// text.
		/// </summary>
		protected string userName;
		protected System.Xml.XmlDocument document;

		public SecurityAccessControl(string xml)
		{
            document = new System.Xml.XmlDocument();
            // LoadXml throws on malformed input, and all later queries expect the root element to
            // be securityaccesscontrol.
            document.LoadXml(xml);

			userUid = XmlUtil.GetAttributeValue<Guid>(document.DocumentElement, "UserUid", Guid.Empty);
			userName = document.DocumentElement.GetAttribute("UserName");
		}

		public Prm.BusinessObject.SecurityMask GetFindTablePermission(string id) {
			// The loader stores Id attributes in lowercase, so the argument is lowercased to match
			// the case-sensitive XPath comparison.
			System.Xml.XmlElement xmlFindTable = (System.Xml.XmlElement) document.SelectSingleNode("/securityaccesscontrol/findtable/ft[@Id='" + id.ToLower() + "']");

			if (xmlFindTable == null) {
				throw new DeveloperException("The FindTable Id of " + id + " could not be found in the security mapping");
			}

			Guid findTableUid = XmlUtil.GetAttributeValue<Guid>(xmlFindTable, "FindTableUid", Guid.Empty);
			return GetPermission(findTableUid);
		}

		public SecurityMask GetPermission(Guid objectUid)
		{
			// An empty uid, which is what GetSecurityUid returns for an unknown id, short-circuits
			// to a mask of 0, so unresolved ids are denied.
			if (objectUid == Guid.Empty) return new SecurityMask(0);
			// Guid.ToString() gives the same hyphenated form the loader wrote with ToString(), so
			// the string equality in the XPath matches.
			XmlElement xmlAccessControl = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/accesscontrol/ac[@ObjectUid='" + objectUid.ToString() + "']");

			if (xmlAccessControl == null) {
				return new SecurityMask(0);
			}

			int permission = XmlUtil.GetAttributeValue<int>(xmlAccessControl, "Permission", 0);
			return new SecurityMask(permission);
		}

		public Prm.BusinessObject.SecurityMask GetPermission(Guid parentObjectUid, Guid objectUid)
		{
			XmlElement xmlAccessControl = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/accesscontrol/ac[@ParentObjectUid='" + parentObjectUid.ToString() + "' and @ObjectUid='" + objectUid.ToString() + "']");
			int permission = XmlUtil.GetAttributeValue<int>(xmlAccessControl, "Permission", 0);
			return new SecurityMask(permission);
		}

		public Prm.BusinessObject.SecurityMask GetPermission(string id)
		{
			Guid securityUid = GetSecurityUid(id);
			return GetPermission(securityUid);
		}
		/// <summary>
		/// Watch the argument order: objectUid is matched against ParentObjectUid, and the uid
		/// resolved from id is matched against ObjectUid.
		/// </summary>
		public Prm.BusinessObject.SecurityMask GetSecurityAccessControlKdb(string id, Guid objectUid)
		{
			Guid securityUid = GetSecurityUid(id);
			return GetPermission(objectUid, securityUid);
		}
		public Prm.BusinessObject.SecurityMask GetSecurityAccessControlKdb(Guid securityUid, Guid objectUid)
		{
			return GetPermission(objectUid, securityUid);
		}

		public bool IsSecurityAllowed(string id, Guid objectUid)
		{
			Guid securityUid = GetSecurityUid(id);
			Prm.BusinessObject.SecurityMask securityMask = GetPermission(objectUid, securityUid);
			return (securityMask != null && securityMask.Allow);
		}
		public bool IsSecurityAllowed(Guid securityUid, Guid objectUid)
		{
			Prm.BusinessObject.SecurityMask securityMask = GetPermission(objectUid, securityUid);
			return (securityMask != null && securityMask.Allow);
		}

		public Prm.BusinessObject.SecurityMask GetSecurityGroupMask(Guid securityGroupUid)
		{
			if (securityGroupUid == Guid.Empty) return new SecurityMask(0);
			XmlElement xmlSecurityGroup = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/securitygroup/sg[@Uid='" + securityGroupUid.ToString() + "']");

			if (xmlSecurityGroup == null) {
				return new SecurityMask(0);
			}

			int permission = XmlUtil.GetAttributeValue<int>(xmlSecurityGroup, "Permission", 0);
			return new SecurityMask(permission);
		}

		public bool ValidateAllowAccess(IWin32Window owner, string objectName)
		{
			return ValidateAllowAccess(owner, objectName, false);
		}

		public bool ValidateAllowAccess(IWin32Window owner, string objectNames, bool suppressMessage)
		{
			string objectDesc = string.Empty;
			// Names separated by ';' are alternatives, and access is granted as soon as one is
			// allowed. For example, with "a;b" where only b is allowed, the method returns true on
			// the second pass with no message and no audit.
			string[] objectNameArray = objectNames.Split(';');
			foreach (string objectName in objectNameArray)
			{
				if (GetPermission(objectName.Trim()).Allow) return true;
				// Denied names are joined with " or ", using the security Name when the id
				// resolves. Two denied ids therefore give "You do not have access to the X or Y
				// function.".
				string securityName = GetSecurityName(objectName);
				if (string.IsNullOrEmpty(securityName)) {
					securityName = objectName;
				}
				if (objectDesc == string.Empty) {
					objectDesc = securityName;
				} else {
					objectDesc = objectDesc + " or " + securityName;
				}
			}
			if (!suppressMessage) {
				if (owner != null) {
					MessageBox.Show(owner,"You do not have access to the " + objectDesc + " function.", "Security Error");
				} else {
					MessageBox.Show("You do not have access to the " + objectDesc + " function.", "Security Error");
				}
			}
			string user = "User " + ((string.IsNullOrEmpty(userName)) ? "unknown" : userName);
			// The exact value securityauditonly skips the audit record, but the message and the
			// false result still apply.
			if (objectNames != "securityauditonly")
			{
				Auditing.WriteAudit(user + " access denied to " + objectNames, "security", Guid.Empty);
			}
			return false;
		}

        /// <summary>
        /// This is a non-UI variant with the same any-of rule, but a denial throws AccessDenied
        /// after auditing. When a dbContext is given, the audit goes through WriteAuditServer with
        /// this machine's name and userUid.
        /// </summary>
        public void ValidateAllowAccess(string objectNames, Framework.Context.DBContext dbContext = null)
        {
            string[] objectNameArray = objectNames.Split(';');
            foreach (string objectName in objectNameArray)
            {
                if (GetPermission(objectName.Trim()).Allow) return;
            }

            string user = "User " + ((string.IsNullOrEmpty(userName)) ? "unknown" : userName);
            if (objectNames != "securityauditonly")
            {
                const string msg = "{0} access denied to {1}";
                string message = string.Format(msg, user, objectNames);

                if (dbContext == null)
                    Auditing.WriteAudit(message, "security", Guid.Empty);
                else
                    Auditing.WriteAuditServer(dbContext, Environment.MachineName, message, "security", Guid.Empty, string.Empty, userUid, string.Empty, Guid.Empty);
            }

            throw new AccessDenied("The user does not have access to " + objectNames);
        }

		public bool ValidateFindTablePermssion(IWin32Window owner, string id, bool newPermission, bool modifyPermission, bool deletePermission)
		{
			return ValidateFindTablePermssion(owner, id, newPermission, modifyPermission, deletePermission, false);
		}

		public bool ValidateFindTablePermssion(IWin32Window owner, string id, bool newPermission, bool modifyPermission, bool deletePermission, bool suppressMessage)
		{
			// This element is fetched only for its Name. GetFindTablePermission throws for an
			// unknown id, so GetAttribute is reached only when the element exists.
			XmlElement xmlFindTable = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/findtable/ft[@Id='" + id.ToLower() + "']");

			SecurityMask mask = GetFindTablePermission(id);
			string name = xmlFindTable.GetAttribute("Name");
			// The checks run in the order new, modify, delete and stop at the first denial, so at
			// most one message is shown.
			if (newPermission && !mask.New) {
				if (!suppressMessage) {
					MessageBox.Show(owner, "You do not have permission to create a " + name + ".", "Security Error");
				}
				return false;
			}
			if (modifyPermission && !mask.Modify) {
				if (!suppressMessage) {
					MessageBox.Show(owner, "You do not have permission to modify a " + name + ".", "Security Error");
				}
				return false;
			}
			if (deletePermission && !mask.Delete) {
				if (!suppressMessage) {
					MessageBox.Show(owner, "You do not have permission to delete a " + name + ".", "Security Error");
				}
				return false;
			}
			return true;
		}

        public SecurityMask GetBatchOwnerDataPermission(Guid batchOwnerUid, Guid accessingUserUid, SecurityMask defaultSecurityMask)
        {
            if (batchOwnerUid == Guid.Empty)
            {
                return defaultSecurityMask;
            }

            // This looks for the row whose ParentObjectUid is the batch owner and whose ObjectUid
            // is the batch owner data security uid. A zero mask means there is no owner-level
            // setting, so the default is returned.
            SecurityMask batchOwnerGetDataMask = GetPermission(batchOwnerUid, SystemGuid.BatchOwnerDataSecurityUid);

            if (batchOwnerGetDataMask.Mask == 0)
            {
                return defaultSecurityMask;
            }
            
            // Security mask exists at batch owner level, so abide by batch owner level
            return batchOwnerGetDataMask;
        }
        public Prm.BusinessObject.SecurityMask GetARBatchSecurityMask(Guid ownerUid, Guid currentUserUid)
        {
            SecurityMask batchMask = GetPermission(SystemGuid.BatchSecurityUid);
            if (ownerUid != Guid.Empty && ownerUid != currentUserUid)
            {
                SecurityMask ownerBatchMask = GetBatchOwnerDataPermission(ownerUid, currentUserUid, new SecurityMask(0));
                const int justBatchGeneralPermission = -389;
                // This applies only when another user owns the batch. Bits set in the constant
                // pass through from batchMask whatever the owner allows. The remaining bits
                // survive only if the owner-level mask also has them.
                batchMask = new SecurityMask(batchMask.Mask & (ownerBatchMask.Mask | justBatchGeneralPermission));
            }
            return batchMask;
        }
		public Prm.BusinessObject.SecurityMask GetMessagePermission(IMessage message)
		{
			List<Guid> users = new List<Guid>();
			int permission = 0;

			// Each recipient that is neither detached nor deleted contributes its user uid, or its
			// group uid when no user is set.
			foreach (MessageUser messageUser in message.MessageUserMessage) {
				if (!messageUser.IsDetached && !messageUser.IsDeleted) {
					if (messageUser.UserUid != Guid.Empty) {
						users.Add(messageUser.UserUid);
					} else if (messageUser.UserGroupUid != Guid.Empty) {
						users.Add(messageUser.UserGroupUid);
					}
					if (messageUser.UserGroupUid == SystemGuid.Everyone) {
						// Addressing the Everyone group ORs in bit 128 whatever the ac rows say.
						permission |= 128;
					}
				}
			}

			// Permissions from every message-security row whose ParentObjectUid equals a collected
			// uid are ORed together, giving the union across recipients. Duplicate uids do no harm
			// because OR is idempotent.
			XmlNodeList xmlAccessControlList = document.SelectNodes("/securityaccesscontrol/accesscontrol/ac[@SecurityUid='" + SystemGuid.MessageSecurityUid.ToString() + "']");

			foreach (XmlElement xmlAccessControl in xmlAccessControlList) {
				Guid parentObjectUid = XmlUtil.GetAttributeValue<Guid>(xmlAccessControl, "ParentObjectUid", Guid.Empty);
				foreach (Guid user in users) {
					if (parentObjectUid == user) {
						permission |= XmlUtil.GetAttributeValue<int>(xmlAccessControl, "Permission", 0);
					}
				}
			}
			return new SecurityMask(permission);
		}

		public System.Xml.XmlNodeList GetSecurityObjects(Guid objectUid)
		{
			return document.SelectNodes("/securityaccesscontrol/accesscontrol/ac[@ObjectUid='" + objectUid.ToString() + "']");
		}

		protected Guid GetSecurityUid(string id)
		{
			// An unknown id returns Guid.Empty, which GetPermission(Guid) turns into a mask of 0.
			XmlElement xmlSecurity = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/security/s[@Id='" + id.ToLower() + "']");

			if (xmlSecurity == null) {
				return Guid.Empty;
			}

			return XmlUtil.GetAttributeValue<Guid>(xmlSecurity, "SecurityUid", Guid.Empty);
		}

		protected string GetSecurityName(string id)
		{
			// Returns null for an unknown id, and ValidateAllowAccess then falls back to the raw
			// id.
			XmlElement xmlSecurity = (XmlElement) document.SelectSingleNode("/securityaccesscontrol/security/s[@Id='" + id.ToLower() + "']");

			if (xmlSecurity == null) {
				return null;
			}

			return xmlSecurity.GetAttribute("Name");
		}
		
		public System.Xml.XmlDocument Xml 
		{
			// Returns the parsed document field itself.
			get { return document; }
		}
	}
}
