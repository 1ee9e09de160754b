/*
 * Applies a user's edit of an attachment-approval message to a shared ObjectContext and saves all
 * of it in one audited save. UpdateMessageAA is the entry point. It can log care-management
 * minutes through UpdateCCMCase, updates the message fields, and syncs assigned users through
 * updateAssignedUser. It then edits the linked attachment group and attachments and links an
 * observation order or referral. Finally it approves or rejects the attachment once, which adds a
 * note and may create HL7 action objects through TriggerHL7ActionObject. A failure result returned
 * early skips the final save, and any exception is logged and reported as a generic failure.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AppService.Core.Models.Attachment;
using AppService.Core.Models.Messages;
using AppService.Core.Models.Messages.Commands;
using AppService.Frameworks.Validation;
using cyviRix.Prm.BusinessObject;
using cyviRix.Framework;
using cyviRix.Framework.Util;
using Neo;
using Neo.Core;
using Neo.Core.Qualifiers;
using log4net;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.DocumentLinking;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Util.Voice;
using cyviRix.FrameworkBO.Interfaces.Messages;

namespace cyviRix.FrameworkBO.Messages
{
    /// <summary>
    /// Stateless apart from the logger, so one instance can serve many calls; every method works
    /// only on the ObjectContext passed to it.
    /// </summary>
    public class AttachmentApprovalMesageService : IAttachmentApprovalMesageService
    {
        /// <summary>
        /// Shared application logger; it is used only in the catch block of UpdateMessageAA.
        /// </summary>
        protected readonly ILog logger;


        public AttachmentApprovalMesageService()
        {
            logger = cyviRix.Framework.Util.Logging.MyLogger;
        }

        /// <summary>
        /// Returns Success with an empty DTO when the context was saved, or Failure with a message.
        /// The early failure returns happen before the save, so nothing from this call is
        /// persisted. Objects already created in the context, such as the care-management log,
        /// remain in that context unsaved.
        /// </summary>
        public CommandResult<AttachmentApprovalMessageDto> UpdateMessageAA(ObjectContext objectContext, UpdateAAMessageCommandDto commandDto, CurrentUserDto user)
        {
            string message = string.Empty;
            try
            {
                // This runs before the message existence check below. A missing message therefore
                // fails inside UpdateCCMCase and ends in the generic "Error saving the message"
                // failure, not "Message Does not exist".
                if (commandDto.CCMDto != null)
                {
                    UpdateCCMCase(objectContext, commandDto);
                }
                Message objMessage = new MessageFactory(objectContext).FindUnique("MessageUid={0}", commandDto.Id);
                if (objMessage == null)
                {
                    return CommandResult.Failure<AttachmentApprovalMessageDto>("Message Does not exist");

                }
                ListMessageUrgency listMessageUrgency = new ListMessageUrgencyFactory(objectContext).FindUnique("MessageUrgencyUid", commandDto.UrgencyId);
                // An urgency id that matches no list row clears the urgency to Guid.Empty instead
                // of failing.
                objMessage.MessageUrgencyUid = listMessageUrgency?.MessageUrgencyUid ?? Guid.Empty;

                ListMessageSubType listMessageSubType = new ListMessageSubTypeFactory(objectContext).FindUnique("MessageSubTypeUid = {0}", commandDto.MessageSubTypeId);
                // The sub type follows the same rule as urgency: an unknown id stores Guid.Empty.
                if (listMessageSubType == null)
                {
                    objMessage.MessageSubTypeUid = Guid.Empty;
                }
                else
                {
                    objMessage.MessageSubTypeUid = listMessageSubType.MessageSubTypeUid;
                }
                objMessage.AutoComplete = commandDto.AutoComplete;
                // A null due date is stored as DateTime.MinValue, not left unchanged.
                objMessage.DateToBeCompleted = commandDto.DueDate ?? DateTime.MinValue;

                // Returns null on success or an error text; on error the field changes above stay
                // unsaved because the method returns before the save.
                var error = updateAssignedUser(objectContext, commandDto);

                if (error != null)
                {
                    return CommandResult.Failure<AttachmentApprovalMessageDto>(error);
                }
                // A strikeout replaces the header with three lines, for example "Strikeout Reason:
                // duplicate", "By: jdoe" and "On: " plus the full date and time. When Strikeout is
                // set, Reason is ignored.
                if (commandDto.Strikeout)
                {
                    objMessage.StrikeOut = true;
                    var builder = new StringBuilder();
                    builder.Append("Strikeout Reason: " + commandDto.StrikeoutReason + "\n");
                    builder.Append("By: " + user.Login + "\n");
                    builder.Append("On: " + DateTime.Now.ToString("F"));
                    objMessage.Header = builder.ToString();
                }
                else if (commandDto.Reason != null)
                {
                    // Newlines are normalised to CRLF, so "line1\nline2" is stored as
                    // "line1\r\nline2".
                    objMessage.Header = commandDto.Reason.Replace("\n", "\r\n");
                }

                // Only the Complete status stamps the completion date and completer; other
                // statuses leave any earlier completion values in place.
                if (commandDto.Status == MessageStatus.Complete)
                {
                    objMessage.DateCompleted = DateTime.Now;
                    objMessage.CompletedByUid = commandDto.ApproveProviderUid;
                }

                // messageAA may be null, so the code below uses null-conditional access. With no
                // approval row, the group lookup runs with a null key.
                var messageAA = new MessageAAFactory(objectContext).FindUnique("MessageUid={0}", commandDto.Id);


                var relAttachmentGroup = new RelAttachmentGroupFactory(objectContext).FindUnique("RelAttachmentGroupUid={0}",
                    messageAA?.RelAttachmentGroupUid);

                // Notes and name are copied only when supplied; a null in the DTO keeps the stored
                // value.
                if (relAttachmentGroup != null)
                {
                    var atGroup = new AttachmentGroupFactory(objectContext).FindUnique("AttachmentGroupUid={0}",
                        relAttachmentGroup.AttachmentGroupUid);
                    if (commandDto.Notes != null)
                    {
                        atGroup.Notes = commandDto.Notes.Replace("\n", "\r\n");
                    }
                    if (commandDto.DocumentName != null)
                    {
                        atGroup.Name = commandDto.DocumentName;
                    }
                }

                AttachmentFactory attachmentFactory = new AttachmentFactory(objectContext);
                //Change Attachment Type
                IEntityObjectList<Attachment> attachments;
                // Attachments come from the message's attachment group when one is linked.
                // Otherwise they come from the group of the voice attachment. When neither
                // applies, the list is null and the attachment edits are skipped.
                if (messageAA?.RelAttachmentGroup != null)
                {
                    attachments =
                        attachmentFactory.Find("AttachmentGroupUid = {0}",
                            messageAA?.RelAttachmentGroup?.AttachmentGroupUid);
                }
                else
                {
                    //Load Voice Attachment from Object
                    if (messageAA != null && messageAA.VoiceAttachmentUid != Guid.Empty)
                    {
                        Attachment refAttachment = new AttachmentFactory(objectContext).FindUnique(
                            "AttachmentUid = {0}",
                            messageAA.VoiceAttachmentUid);

                        attachments = attachmentFactory.Find("AttachmentGroupUid = {0}",
                            refAttachment.AttachmentGroupUid);

                    }
                    else
                    {
                        attachments = null;
                    }
                }
                if (attachments != null)
                {
                    // Every attachment in the group gets the same type, and a null
                    // AttachmentTypeUid clears the type on all of them.
                    Guid? attachmentType = commandDto.AttachmentTypeUid;
                    foreach (var attachment in attachments)
                    {
                        attachment.AttachmentTypeUid = attachmentType;
                    }
                    foreach (cyviRix.Prm.BusinessObject.Attachment attachment in attachments)
                    {
                        // Without attachment infos no file names change; the break ends the loop
                        // on its first pass.
                        if (commandDto.AttachmentInfos == null) break;
                        var attachmentDemoDto = commandDto.AttachmentInfos.Where(x => x.AttachmentUid == attachment.AttachmentUid);
                        if (attachmentDemoDto != null && attachmentDemoDto.Count() >= 1)
                        {
                            var avFileName = attachmentDemoDto.First();
                            // The extension is appended only when the new name does not already
                            // contain it. For example, "report" with ".pdf" becomes "report.pdf",
                            // while "report.pdf" is kept as is. The check is Contains, not
                            // EndsWith.
                            if (avFileName.FileName.Contains(attachment.FileExtension))
                            {
                                attachment.FileName = avFileName.FileName;
                            }
                            else
                            {
                                attachment.FileName = avFileName.FileName + attachment.FileExtension;
                            }
                        }
                    }
                }

                // The order id arrives as a string and is parsed with new Guid. A malformed value
                // throws and ends in the generic failure at the catch.
                if (commandDto.ObservationOrderUid != null)
                {

                    RelAttachmentGroup rag = new RelAttachmentGroupFactory(objectContext).FindFirst("RelAttachmentGroupUid = {0}", messageAA.RelAttachmentGroupUid);

                    rag.ObservationOrderUid = new Guid(commandDto.ObservationOrderUid);

                    ObservationOrder oo = new ObservationOrderFactory(objectContext).FindFirst("ObservationOrderUid = {0}", rag.ObservationOrderUid);

                    // The group's visit is taken from the order, so the attachment and order point
                    // to the same visit.
                    rag.VisitUid = oo.VisitUid;

                    // The result status is only raised, never lowered. A status of 3 becomes 7,
                    // while 9 stays 9.
                    if (oo.ResultStatusID < 7)
                    {
                        oo.ResultStatusID = 7; //VIEW
                    }

                    // A missing case phase is copied from the visit's patient case, but only when
                    // the visit and its case are both set.
                    if (oo.CaseTypePhaseUid == Guid.Empty && oo.VisitUid != Guid.Empty && oo.Visit.PatientCaseUid != Guid.Empty)
                    {
                        oo.CaseTypePhaseUid = oo.Visit.PatientCase.CaseTypePhaseUid;
                    }

                    // The result time is set only when the column is database null, so an existing
                    // result time is kept.
                    if (oo.IsDBNullValue("ResultDateTime"))
                        oo.ResultDateTime = DateTime.Now;
                }

                // The referral is read twice: once through the outstanding-orders view to learn
                // its kind, and once as a PatientReferral row that can be updated.
                if (commandDto.PatientProviderRelationshipUid != Guid.Empty)
                {
                    //Update the Patient Provider Relationship 
                    RelAttachmentGroup rag = new RelAttachmentGroupFactory(objectContext)
                        .FindFirst("RelAttachmentGroupUid = {0}", messageAA.RelAttachmentGroupUid);

                    var referral = new ViewOutstandingOrdersFactory(objectContext).FindObject(commandDto.PatientReferralUid);
                    var referral1 = new PatientReferralFactory(rag.Context).FindObject(commandDto.PatientReferralUid);
                    if (referral.ForeignKeyIndex == 2)//This is Lab referral.
                    {
                        // Update ReferralTrackingstatus
                        var listReferralTrackingStatus = new ListReferralTrackingStatusFactory(rag.Context).FindObject(new Guid("5FBC0ABF-8F0C-4A5A-AB8C-2A4BBBDF1DA6"));//MOH4 = {5FBC0ABF-8F0C-4A5A-AB8C-2A4BBBDF1DA6}
                        // The tracking status is changed only when the list row exists and is
                        // active; otherwise the referral keeps its status.
                        if (listReferralTrackingStatus != null && !listReferralTrackingStatus.Inactive)//Update to MOH4
                        {
                            if (referral1.ReferralTrackingStatusUid != listReferralTrackingStatus.ReferralTrackingStatusUid)
                            {
                                referral1.ReferralTrackingStatusUid = listReferralTrackingStatus.ReferralTrackingStatusUid;
                            }
                        }

                    }
                    // The relationship and referral ids are written whether or not the referral is
                    // a lab referral.
                    rag.PatientProviderRelationshipUid = commandDto.PatientProviderRelationshipUid;
                    rag.PatientReferralUid = commandDto.PatientReferralUid;
                }

                // Approval or rejection happens only once. A message already approved or rejected
                // skips this whole block, including the note, the modified stamp and the HL7
                // trigger.
                if (messageAA != null)
                {
                    if (commandDto.Approved || commandDto.Rejected)
                    {
                        if (!messageAA.Rejected && !messageAA.Approved)
                        {
                            // When both flags are set, approval wins and the rejection branch is
                            // not taken.
                            if (commandDto.Approved)
                            {
                                messageAA.SetApproved(commandDto.Approved, commandDto.ApproveProviderUid);
                                message = "The attachment was approved.";

                                Guid empty = System.Guid.Empty;
                                // For a voice attachment, the rtf document in the same attachment
                                // group is decoded as UTF-8. It is then merged into the note for
                                // that voice attachment.
                                if (messageAA.VoiceAttachmentUid != empty)
                                {
                                    Attachment refAttachment = new AttachmentFactory(objectContext).FindFirst(
                                        "AttachmentUid={0}",
                                        messageAA.VoiceAttachmentUid);
                                    Attachment docAttachment = new AttachmentFactory(objectContext).FindFirst(
                                        "AttachmentGroupUid={0} and AttachmentContentType = 'rtf'",
                                        refAttachment.AttachmentGroupUid);
                                    InNoteTextSection ns = new InNoteTextSection();
                                    ns.RawFileText = System.Text.Encoding.UTF8.GetString(
                                        docAttachment.AttachmentData, 0,
                                        docAttachment.AttachmentData.Length);
                                    ns.MergeInNote(messageAA.VoiceAttachmentUid, empty, objectContext, true);
                                }
                            }
                            else if (commandDto.Rejected)
                            {
                                // The text is appended to the empty message variable, so the note
                                // reads only "The attachment was rejected.".
                                messageAA.Rejected = commandDto.Rejected;
                                message += "The attachment was rejected.";

                                //Move attachment to 'Rejected'  folder
                                string errorMessage = null;
                                string rejectedMessage = null;
                                // Only the first attachment of the group is moved to the rejected
                                // location.
                                if (attachments != null && attachments.Count > 0)
                                {
                                    MoveAttachmentToRejectedServer.MoveAttachmentToRejected(objectContext,
                                        commandDto.ApproveProviderUid, attachments[0].AttachmentUid,
                                        out errorMessage);
                                    if (!string.IsNullOrEmpty(errorMessage))
                                    {
                                        if (!string.IsNullOrEmpty(rejectedMessage))
                                        {
                                            rejectedMessage = rejectedMessage + "; " + errorMessage;
                                        }
                                        else
                                        {
                                            rejectedMessage = errorMessage;
                                        }
                                    }
                                }

                                // A move error becomes a failure result returned before the save,
                                // so the rejection flag set above is not persisted.
                                if (!string.IsNullOrEmpty(rejectedMessage))
                                {
                                    return CommandResult.Failure<AttachmentApprovalMessageDto>(rejectedMessage);
                                }

                            }

                            // The modified stamp is written for both approval and rejection, using
                            // the approving provider id.
                            messageAA.LastModifiedByUid = commandDto.ApproveProviderUid;
                            messageAA.LastModifiedDate = DateTime.Now;

                            //Add Message Note


                            if (!string.IsNullOrEmpty(message))
                            {
                                MessageNoteFactory factory = new MessageNoteFactory(objectContext);
                                MessageNote note = factory.CreateObject();
                                note.MessageUid = objMessage.MessageUid;
                                note.CreatedByUid = user.UserUid;
                                note.Note = message;
                            }


                            // MessageXML is optional. Without it no HL7 action objects are
                            // created.
                            XmlDocument mydoc = new XmlDocument();
                            if (objMessage.MessageXML != null)
                            {
                                mydoc.LoadXml(objMessage.MessageXML);

                                //Trigger Message for HL7
                                String attGroupId = getMessageElement(mydoc, "ATTACHMENTGROUP");
                                Guid attGroupUid;
                                // A missing or malformed ATTACHMENTGROUP value falls back to
                                // Guid.Empty, and the group lookup then runs with that key.
                                attGroupUid = Guid.TryParse(attGroupId, out attGroupUid) ? attGroupUid : Guid.Empty;
                                AttachmentGroup att = new AttachmentGroupFactory(objectContext).FindFirst(
                                    "AttachmentGroupUid = {0}", attGroupUid);

                                if (att != null)
                                {
                                    var relAttGroup = new RelAttachmentGroupFactory(objectContext).FindFirst(
                                        "AttachmentGroupUid = {0}", attGroupUid);
                                    if (relAttGroup != null)
                                    {
                                        // HL7 action objects are created only when both the
                                        // attachment group and a relation row for it exist.
                                        TriggerHL7ActionObject(objectContext, messageAA, relAttGroup);
                                    }
                                }
                            }
                        }
                    }
                }

                //Save Context Changes
                ObjectContextUtil.SaveChangesWithAudit(objectContext, "user", string.Empty);
            }
            catch (Exception e)
            {
                // Every exception, including parse and null-reference failures in the steps above,
                // is logged. It is then reported to the caller only as "Error saving the message".
                cyviRix.Framework.Util.Logging.LogException(logger, $"Error", e);
                return CommandResult.Failure<AttachmentApprovalMessageDto>("Error saving the message");
            }

            // The success result carries a new empty DTO, not the updated message.
            return CommandResult.Success(new AttachmentApprovalMessageDto());
        }

        /// <summary>
        /// Method creates a PatientCareManagementLog entry for the message
        /// </summary>
        /// <param name="oc"></param>
        /// <param name="updateDto"></param>
        public void UpdateCCMCase(ObjectContext oc, UpdateAAMessageCommandDto updateDto)
        {

            // The message must exist, since its PersonUid and MessageUid are read without a null
            // check. The caller runs this method before checking that the message exists.
            Message message = new MessageFactory(oc).FindUnique("MessageUid={0}", updateDto.Id);

            // The log row is only created in the context; the caller's final save persists it.
            PatientCareManagementLog pccl = new PatientCareManagementLogFactory(oc).CreateObject();
            pccl.PatientUid = message.PersonUid;
            if (updateDto.CCMDto.BillingProvider != null)
            {
                // BillingProvider is a string parsed with Guid.Parse, so a malformed value throws.
                // When it is null, the approving provider is billed.
                pccl.ProviderUid = Guid.Parse(updateDto.CCMDto.BillingProvider);
            }
            else
            {
                pccl.ProviderUid = updateDto.ApproveProviderUid;
            }

            // Both the log date and the modified date are taken from the server clock at the time
            // of the call.
            pccl.LogDate = DateTime.Now;
            pccl.LogMinutes = updateDto.CCMDto.LoggedMinutes;
            pccl.LoggedFromMessageUid = message.MessageUid;

            pccl.IsApproved = updateDto.CCMDto.MinutesApproved;
            pccl.IsCPO = updateDto.CCMDto.IsCpo;
            pccl.IsCCM = updateDto.CCMDto.IsCcm;
            pccl.LastModifiedDate = DateTime.Now;
            pccl.LastModifiedByUid = updateDto.ApproveProviderUid;

            pccl.MedicalDecisionComplexityHighOrMedium = updateDto.CCMDto.ComplexDecisionMaking;

        }
        /// <summary>
        /// Creates HL7 action objects for the attachment group when the lab partner sends base64 MDM
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="messageAA"></param>
        /// <param name="relAttachmentGroup"></param>
        public void TriggerHL7ActionObject(ObjectContext objectContext, MessageAA messageAA,
            RelAttachmentGroup relAttachmentGroup)
        {
            //Commit only if order and laboratory exist
            var order = new ObservationOrderFactory(objectContext).FindFirst("ObservationOrderUid = {0}",
                relAttachmentGroup.ObservationOrderUid);

            // Each missing piece ends the method silently. Nothing is created unless the order,
            // its laboratory, a partner with the same external id and that partner's settings all
            // exist.
            if (order == null)
            {
                return;
            }
            if (order.Laboratory == null)
            {
                return;
            }
            HL7Partner hl7Partner = new HL7PartnerFactory(objectContext).FindFirst("ExternalId= {0}", order.Laboratory.ExternalID);
            if (hl7Partner == null)
            {
                return;
            }

            if (hl7Partner.TransmissionSettings == null)
            {
                return;
            }
            //Parse XML
            XmlDocument mydoc = new XmlDocument();
            // Settings must be well-formed XML; a parse error propagates to the caller's catch.
            mydoc.LoadXml(hl7Partner.TransmissionSettings);

            // The option is read as an attribute of the settings' first node. The attribute name
            // must match case exactly, but its value is compared case-insensitively, so "True" and
            // "TRUE" both enable sending.
            string sendMDM = GetMessageOptionValue(mydoc, "sendBase64MDM");
            if (sendMDM == null)
            {
                return;
            }
            if (!sendMDM.ToUpper().Equals("TRUE"))
            {
                return;
            }

            // Only partner messages marked Send = 1 produce action objects.
            IEntityObjectList<HL7PartnerMessage> hl7PartnerMessages = hl7Partner.HL7PartnerMessageHL7Partner.Find("Send = {0}", 1);

            foreach (HL7PartnerMessage hl7PartnerMsg in hl7PartnerMessages)
            {
                // One action object is created per sendable partner message, each pointing at the
                // attachment group, with the message's send function as its action type.
                HL7ActionTypeObjectFactory hl7ActionTypeObjectFactory = new HL7ActionTypeObjectFactory(objectContext);
                HL7ActionTypeObject object1 = hl7ActionTypeObjectFactory.CreateObject();
                object1.HL7PartnerMessageUid = hl7PartnerMsg.HL7PartnerMessageUid;
                object1.ActionType = hl7PartnerMsg.SendFunction;
                object1.ObjectType = "Attachment";
                object1.ObjectUid = relAttachmentGroup.AttachmentGroupUid;
                object1.LastModifiedDate = DateTime.Now;
            }

        }
        /// <summary>
        /// Returns the inner text of the first direct child of the start node whose uppercased name
        /// equals Element, or null if there is none. Element must be passed in upper case, for
        /// example "ATTACHMENTGROUP". For a document, the search starts from its first child node.
        /// </summary>
        private static string getMessageElement(XmlNode xMapping, string Element)
        {
            XmlNode xTop = xMapping;
            if (xTop.NodeType == XmlNodeType.Document)
            {
                xTop = xTop.FirstChild; //Navigate bas on document
            }
            if (xTop == null)
            return null;
            //If the Element is not found we will return null
            foreach (XmlNode node in xTop.ChildNodes)
            {
                if (node.Name != null && node.Name.ToUpper().Equals(Element))
                {
                    return node.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the named attribute's value from the start node, or null when there are no
        /// attributes or no such attribute. For a document, it reads from the document's first
        /// child node.
        /// </summary>
        private static string GetMessageOptionValue(XmlNode xMapping, String optionName)
        {
            XmlNode xTop = xMapping;
            if (xTop.NodeType == XmlNodeType.Document)
            {
                xTop = xTop.FirstChild; //Navigate bas on document
            }
            if (xTop.Attributes != null && xTop.Attributes[optionName] != null)
            {
                return xTop.Attributes[optionName].Value;
                //Is case sensitive check
            }
            return null;
        }
        /// <summary>
        /// Returns null on success, or an error text when an assigned id cannot be resolved. The
        /// changes made before that error stay in the context.
        /// </summary>
        public String updateAssignedUser(ObjectContext objectContext, UpdateAAMessageCommandDto commandDto)
        {
            String error = null;

            //Delete previous records
            DynamicQualifier qualifier = new DynamicQualifier();
            qualifier.AppendCondition(MessageUser.PropertyNames.MessageUid, commandDto.Id
            );
            FetchSpecification<MessageUser> fs = new FetchSpecification<MessageUser>(objectContext);
            fs.Qualifier = qualifier.Qualifer;
            // Existing rows are loaded before the null check, but a null AssignedUsers list
            // returns without any change.
            IEntityObjectList<MessageUser> messageUsers = fs.GetObjects();

            if (commandDto.AssignedUsers == null)
                return null;
            List<Guid> assignedUsers = new List<Guid>();
            foreach (var temp in commandDto.AssignedUsers)
            {
                assignedUsers.Add(temp.UserId);
            }

            // A row whose UserUid is not in the new list is deleted, so users dropped from the DTO
            // lose the assignment.
            foreach (MessageUser messageUser in messageUsers)
            {
                if (!assignedUsers.Contains(messageUser.UserUid))
                {
                    messageUser.Delete();
                }
            }
            var viewFindUserAndUserGroup = new ViewFindUserAndUserGroupFactory(objectContext);
            MessageUserFactory factoryMU = new MessageUserFactory(objectContext);

            foreach (var assignedUser in commandDto.AssignedUsers.ToList())
            {
                var user = viewFindUserAndUserGroup.FindFirst(
                    "UId = {0}", assignedUser.UserId);

                // An id that is missing from the user and group view but present in the facility
                // portal group view is skipped without a row. An id missing from both views
                // returns an error.
                if (user == null)
                {
                    var aaf =
                        new ViewFindUserAndUserGroupAndFacilityPortalGroupFactory(objectContext).FindFirst(
                            "UId ={0}",
                            assignedUser.UserId);

                    if (aaf != null) continue;
                    {
                        error = "Assigned User can not be found";
                        return error;
                    }
                }
                // IsUser is written back onto the incoming DTO item, so the caller's object is
                // changed.
                assignedUser.IsUser = user.UserGroupType != "Group";
                // An existing row for this message and user is reused, so repeated ids do not
                // create duplicate rows.
                MessageUser mu = factoryMU.FindFirst(
                    "MessageUid={0} and UserUid={1}", commandDto.Id, assignedUser.UserId);

                if (mu == null)
                {
                    mu = factoryMU.CreateObject();
                }

                mu.MessageUid = commandDto.Id;

                // Groups are stored in UserGroupUid and single users in UserUid.
                if (user.UserGroupType == "Group")
                {
                    mu.UserGroupUid = user.UId;
                }
                else
                {
                    mu.UserUid = user.UId;
                }

                mu.LastModifiedDate = DateTime.Now;
                mu.LastModifiedByUid = commandDto.ApproveProviderUid;
            }
            return error;
        }

    }
}
