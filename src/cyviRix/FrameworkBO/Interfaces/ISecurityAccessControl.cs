/*
 * Declares the permission checks answered from one user's security access control document.
 * Lookups return a SecurityMask by string id, object uid or both. The IsSecurityAllowed methods
 * answer yes or no. The validation methods that take an owner window return a bool.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.Interfaces;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Answers a user's permission checks from the security access control document built for that
    /// user (SecurityAccessControlLoader.GetSAC).
    /// </summary>
    public interface ISecurityAccessControl
    {
        SecurityMask GetFindTablePermission(string id);

        /// <summary>
        /// By the object alone; the next overload checks it within a parent object.
        /// </summary>
        SecurityMask GetPermission(Guid objectUid);

        SecurityMask GetPermission(Guid parentObjectUid, Guid objectUid);

        SecurityMask GetPermission(string id);

        SecurityMask GetSecurityAccessControlKdb(string id, Guid objectUid);

        SecurityMask GetSecurityAccessControlKdb(Guid securityUid, Guid objectUid);

        bool IsSecurityAllowed(string id, Guid objectUid);

        bool IsSecurityAllowed(Guid securityUid, Guid objectUid);

        SecurityMask GetSecurityGroupMask(Guid securityGroupUid);

        bool ValidateAllowAccess(IWin32Window owner, string objectName);

        /// <summary>
        /// Same check as the two-argument form, with the suppressMessage flag added.
        /// </summary>
        bool ValidateAllowAccess(IWin32Window owner, string objectNames, bool suppressMessage);

        /// <summary>
        /// This form takes no window, returns nothing, and has an optional dbContext.
        /// </summary>
        void ValidateAllowAccess(string objectNames, DBContext dbContext = null);

        /// <summary>
        /// Takes one flag each for new, modify and delete permission.
        /// </summary>
        bool ValidateFindTablePermssion(IWin32Window owner, string id, bool newPermission, bool modifyPermission, bool deletePermission);

        bool ValidateFindTablePermssion(IWin32Window owner, string id, bool newPermission, bool modifyPermission, bool deletePermission, bool suppressMessage);

        SecurityMask GetBatchOwnerDataPermission(Guid batchOwnerUid, Guid accessingUserUid, SecurityMask defaultSecurityMask);

        SecurityMask GetARBatchSecurityMask(Guid ownerUid, Guid currentUserUid);

        SecurityMask GetMessagePermission(IMessage message);

        XmlNodeList GetSecurityObjects(Guid objectUid);

        /// <summary>
        /// The underlying document, with a getter only.
        /// </summary>
        XmlDocument Xml { get; }
    }
}
