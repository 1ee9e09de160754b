/*
 * Integration tests that build an application root per test, seed rows through business-object
 * factories in a setup context, call one service, and re-read the outcome in a fresh read context.
 * The first group drives the attachment approval message update through the service that `Update`
 * resolves, and checks messages, notes, attachments, links, lab orders, HL7 queue rows and care
 * logs. The second loads a security access control document for a seeded user and asks it
 * permission questions. The third exports customization XML from one root and imports it into
 * another. Helpers at the end build seed rows, commands and access grants, parse export XML and
 * close modal dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using AppService.Core.Models.Attachment;
using AppService.Core.Models.Messages;
using AppService.Core.Models.Messages.Commands;
using AppService.Frameworks.Validation;
using ApplicationServer;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;
using cyviRix.FrameworkBO;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Interfaces.Messages;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Xunit;
using Forms = System.Windows.Forms;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Issue 6: the attachment approval message update, the security access control document and
    /// its permission checks, and the import/export of customizations, all from the composition root.
    /// </summary>
    public class MessagesTests
    {
        /// <summary>
        /// Passed as the approving provider in every command; tests expect it back as the last
        /// modifier, the completer and the provider on the care log.
        /// </summary>
        private static readonly Guid Provider = Guid.NewGuid();
        /// <summary>
        /// Passed to the service as the acting user; tests expect it as the note author, and its
        /// login appears in the strikeout header.
        /// </summary>
        private static readonly CurrentUserDto User = new CurrentUserDto { UserUid = Guid.NewGuid(), Login = "jdoe" };
        /// <summary>
        /// The referral tracking status the lab referral test expects after linking; it is compared
        /// as is.
        /// </summary>
        private static readonly Guid Moh4 = new Guid("5FBC0ABF-8F0C-4A5A-AB8C-2A4BBBDF1DA6");
        /// <summary>
        /// Assembly-qualified type name written into each `Object` element by `LayoutData`, so the
        /// export sees the element as a find text control naming a find table.
        /// </summary>
        private const string FindTextControl = "cyviRix.Prm.Client.UI.BaseControls.FindTextControl, cyviRix.Prm.Client";

        #region Attachment approval message: jobs

        /// <summary>
        /// Runs the full approval path: the command sets urgency, notes, name, attachment info, an
        /// order link and care minutes, and every effect is then checked in one read context.
        /// </summary>
        [Fact]
        public void ApprovingAScanLinksTheLabOrderQueuesTheHl7DocumentAndLogsCareTime()
        {
            CompositionRoot root = TestRoot.Create();
            Guid phase = Guid.NewGuid();
            Guid orderUid = Guid.Empty;
            Guid visitUid = Guid.Empty;
            // The lab order is made inside the setup callback so it is saved with the message; the
            // partner is set to send base64 MDM, which is what lets the HL7 row appear.
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                orderUid = CreateLabOrder(oc, m.PatientUid, phase, "true", out visitUid);
            });
            Guid urgent = Read(root.DBContext, oc => new ListMessageUrgencyFactory(oc).FindFirst("Name = {0}", "Urgent").MessageUrgencyUid);

            // `Command` supplies id, provider, open status and an empty assignee list; this test
            // adds the approval fields on top.
            UpdateAAMessageCommandDto command = Command(aa);
            command.Approved = true;
            command.UrgencyId = urgent;
            // A bare newline is sent on purpose: the stored group notes are expected with a
            // carriage return added before it.
            command.Notes = "Reviewed\nfiled";
            command.DocumentName = "Lab result";
            command.AttachmentInfos = new List<AttachmentInfoDto> { new AttachmentInfoDto { AttachmentUid = aa.AttachmentUid, FileName = "Lab result" } };
            // The order uid travels as text, so the service has to parse it back to a Guid before
            // linking.
            command.ObservationOrderUid = orderUid.ToString();
            command.CCMDto = new CCMDto { LoggedMinutes = 20, MinutesApproved = true, IsCcm = true };
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                Assert.Equal(urgent, new MessageFactory(oc).FindObject(aa.MessageUid).MessageUrgencyUid);
                MessageAA messageAA = new MessageAAFactory(oc).FindObject(aa.MessageUid);
                Assert.True(messageAA.Approved);
                // The modifier is the command's provider and not the acting user, while the note
                // below is authored by the acting user.
                Assert.Equal(Provider, messageAA.LastModifiedByUid);
                MessageNote note = Assert.Single(new MessageNoteFactory(oc).Find("MessageUid = {0}", aa.MessageUid));
                Assert.Equal("The attachment was approved.", note.Note);
                Assert.Equal(User.UserUid, note.CreatedByUid);

                AttachmentGroup group = new AttachmentGroupFactory(oc).FindObject(aa.AttachmentGroupUid);
                // Only the line ending changes here, "Reviewed\nfiled" becomes
                // "Reviewed\r\nfiled"; the text is otherwise unchanged.
                Assert.Equal("Reviewed\r\nfiled", group.Notes);
                Assert.Equal("Lab result", group.Name);
                // The document name replaces the file name but the attachment keeps its ".pdf"
                // extension, giving "Lab result.pdf".
                Assert.Equal("Lab result.pdf", new AttachmentFactory(oc).FindObject(aa.AttachmentUid).FileName);

                // The approved document is linked to both the order and the order's visit, which
                // the service must look up from the order.
                RelAttachmentGroup link = new RelAttachmentGroupFactory(oc).FindObject(aa.RelAttachmentGroupUid);
                Assert.Equal(orderUid, link.ObservationOrderUid);
                Assert.Equal(visitUid, link.VisitUid);
                ObservationOrder order = new ObservationOrderFactory(oc).FindObject(orderUid);
                // `CreateLabOrder` starts the order at status 3; approval is expected to move it
                // to 7, copy the phase of the patient case into the order and stamp a result time.
                Assert.Equal(7, order.ResultStatusID);
                Assert.Equal(phase, order.CaseTypePhaseUid);
                Assert.NotNull(order.ResultDateTime);

                // Exactly one queue row is expected, and only for the partner message that is
                // marked to send; the second partner message made in `CreateLabOrder` must not add
                // a row.
                HL7ActionTypeObject hl7 = Assert.Single(new HL7ActionTypeObjectFactory(oc).Find("ObjectUid = {0}", aa.AttachmentGroupUid));
                Assert.Equal("MDM^T02", hl7.ActionType);
                Assert.Equal("Attachment", hl7.ObjectType);

                // The care log row is found by the message it came from; its minutes and flags are
                // copied from the command's care DTO.
                PatientCareManagementLog log = Assert.Single(new PatientCareManagementLogFactory(oc).Find("LoggedFromMessageUid = {0}", aa.MessageUid));
                Assert.Equal(aa.PatientUid, log.PatientUid);
                Assert.Equal(Provider, log.ProviderUid);
                Assert.Equal(20, log.LogMinutes);
                Assert.True(log.IsApproved);
                Assert.True(log.IsCCM);
            }
        }

        /// <summary>
        /// Rejection needs the seeded folder named "Rejected"; the test looks that folder up by
        /// name and expects the attachment's type to point to it.
        /// </summary>
        [Fact]
        public void RejectingAnAttachmentMovesItToTheRejectedFolder()
        {
            CompositionRoot root = TestRoot.Create();
            AaMessage aa = CreateAaMessage(root.DBContext);

            UpdateAAMessageCommandDto command = Command(aa);
            command.Rejected = true;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                MessageAA messageAA = new MessageAAFactory(oc).FindObject(aa.MessageUid);
                Assert.True(messageAA.Rejected);
                Assert.False(messageAA.Approved);
                // The same folder row deleted by the failing rejection test; here it is present
                // and is the attachment's expected new type.
                Guid rejectedFolder = new ListAttachmentTypeFactory(oc).FindFirst("Name = {0}", "Rejected").AttachmentTypeUid;
                Assert.Equal(rejectedFolder, new AttachmentFactory(oc).FindObject(aa.AttachmentUid).AttachmentTypeUid);
                Assert.Equal("The attachment was rejected.", Assert.Single(new MessageNoteFactory(oc).Find("MessageUid = {0}", aa.MessageUid)).Note);
            }
        }

        /// <summary>
        /// Replacing assignees is checked with one user and one group, so the service must tell the
        /// two kinds apart by looking the id up.
        /// </summary>
        [Fact]
        public void ReassigningReplacesTheAssignedUsersAndGroups()
        {
            CompositionRoot root = TestRoot.Create();
            Guid formerUser = Guid.NewGuid();
            Guid newUser = Guid.NewGuid();
            Guid group = Guid.NewGuid();
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                // A prior assignee that the command leaves out; the expected count of two proves
                // it was removed rather than kept.
                Assign(oc, m.MessageUid, formerUser);
                new UserPRMFactory(oc).CreateObject(newUser);
                // The group exists only as a user group row, so the service must classify it as a
                // group, not a user.
                new ListUserGroupFactory(oc).CreateObject(group).Name = "Nurses";
            });

            UpdateAAMessageCommandDto command = Command(aa);
            command.AssignedUsers = new List<AssignedUserDto> { new AssignedUserDto { UserId = newUser }, new AssignedUserDto { UserId = group } };
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            // The service writes its classification back onto the command's DTOs: true for the
            // user row, false for the group row.
            Assert.True(command.AssignedUsers[0].IsUser);
            Assert.False(command.AssignedUsers[1].IsUser);
            List<MessageUser> assigned = Read(root.DBContext, oc => new MessageUserFactory(oc).Find("MessageUid = {0}", aa.MessageUid).ToList());
            Assert.Equal(2, assigned.Count);
            // A user assignee is stored with an empty group uid and a group assignee with an empty
            // user uid, never both filled.
            Assert.Contains(assigned, u => u.UserUid == newUser && u.UserGroupUid == Guid.Empty);
            Assert.Contains(assigned, u => u.UserGroupUid == group && u.UserUid == Guid.Empty);
        }

        /// <summary>
        /// The referral uid is shared on purpose: the same Guid keys an observation order row and a
        /// patient referral row, so one id covers both.
        /// </summary>
        [Fact]
        public void LinkingALabReferralLinksTheDocumentAndSetsTheReferralToMoh4()
        {
            CompositionRoot root = TestRoot.Create();
            Guid referralUid = Guid.NewGuid();
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                new ObservationOrderFactory(oc).CreateObject(referralUid).PatientUid = m.PatientUid;
                // A random status is set first so the later assertion shows the update replaced it
                // with `Moh4`.
                new PatientReferralFactory(oc).CreateObject(referralUid).ReferralTrackingStatusUid = Guid.NewGuid();
            });

            UpdateAAMessageCommandDto command = Command(aa);
            command.PatientProviderRelationshipUid = Guid.NewGuid();
            command.PatientReferralUid = referralUid;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                Assert.Equal(Moh4, new PatientReferralFactory(oc).FindObject(referralUid).ReferralTrackingStatusUid);
                RelAttachmentGroup link = new RelAttachmentGroupFactory(oc).FindObject(aa.RelAttachmentGroupUid);
                // The link takes both the provider relationship uid and the referral uid straight
                // from the command.
                Assert.Equal(command.PatientProviderRelationshipUid, link.PatientProviderRelationshipUid);
                Assert.Equal(referralUid, link.PatientReferralUid);
            }
        }

        /// <summary>
        /// Dictation approval needs a visit note, a voice attachment and an RTF transcription in
        /// the same group, with the message pointing at the voice file.
        /// </summary>
        [Fact]
        public void ApprovingADictationMergesItsTranscriptionIntoTheVisitNote()
        {
            CompositionRoot root = TestRoot.Create();
            Guid visitCommentUid = Guid.Empty;
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                Visit visit = new VisitFactory(oc).CreateObject();
                visit.PatientUid = m.PatientUid;
                VisitComment visitComment = new VisitCommentFactory(oc).CreateObject();
                visitComment.VisitUid = visit.VisitUid;
                visitComment.PhysicianCommentHTML = "<p>Seen today.</p>";
                visitCommentUid = visitComment.VisitCommentUid;
                // The link must carry the visit, since the merge target is the comment of the
                // visit the document is linked to.
                new RelAttachmentGroupFactory(oc).FindObject(m.RelAttachmentGroupUid).VisitUid = visit.VisitUid;

                Attachment voice = new AttachmentFactory(oc).CreateObject();
                voice.AttachmentGroupUid = m.AttachmentGroupUid;
                voice.FileName = "dictation";
                voice.FileExtension = ".wav";
                Attachment transcription = new AttachmentFactory(oc).CreateObject();
                transcription.AttachmentGroupUid = m.AttachmentGroupUid;
                // The transcription is found by content type, not by name; its bytes are the RTF
                // body the merge reads.
                transcription.AttachmentContentType = "rtf";
                transcription.AttachmentData = Encoding.UTF8.GetBytes(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 Patient is doing well.\par}");
                // Marking the message's voice attachment is what turns this approval into a
                // dictation approval.
                new MessageAAFactory(oc).FindObject(m.MessageUid).VoiceAttachmentUid = voice.AttachmentUid;
            });

            UpdateAAMessageCommandDto command = Command(aa);
            command.Approved = true;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            string note = Read(root.DBContext, oc => new VisitCommentFactory(oc).FindObject(visitCommentUid).PhysicianCommentHTML);
            // The existing HTML must stay at the start and the RTF's plain text be appended after
            // it, so the merge appends and does not replace.
            Assert.StartsWith("<p>Seen today.</p>", note);
            Assert.Contains("Patient is doing well.", note);
        }

        #endregion

        #region Attachment approval message: rules and error paths

        [Fact]
        public void AnUnknownMessageIsRefused()
        {
            CompositionRoot root = TestRoot.Create();
            // An `AaMessage` with only a fresh message uid, so no message row matches the
            // command's id.
            UpdateAAMessageCommandDto command = Command(new AaMessage { MessageUid = Guid.NewGuid() });

            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.False(result.IsSuccess);
            // The refusal text is compared exactly, including its capitalization.
            Assert.Equal("Message Does not exist", result.GetFirstError());
        }

        /// <summary>
        /// Three kinds of assignee are covered: a group linked to a service site is accepted, and
        /// an id matching nothing is refused.
        /// </summary>
        [Fact]
        public void AssigneesMustBeKnownUsersGroupsOrFacilityPortalGroups()
        {
            CompositionRoot root = TestRoot.Create();
            Guid portalGroup = Guid.NewGuid();
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                new ListUserGroupFactory(oc).CreateObject(portalGroup).Name = "Facility";
                // The site link is what makes the group a facility portal group; it has no other
                // field set.
                new RelServiceSiteUserGroupFactory(oc).CreateObject().UserGroupUid = portalGroup;
            });

            UpdateAAMessageCommandDto portal = Command(aa);
            portal.AssignedUsers.Add(new AssignedUserDto { UserId = portalGroup });
            Assert.True(Update(root, portal).IsSuccess);
            // The portal assignee is accepted, yet no message user row is expected for it, so such
            // groups pass validation without being stored.
            Assert.Empty(Read(root.DBContext, oc => new MessageUserFactory(oc).Find("MessageUid = {0}", aa.MessageUid).ToList()));

            UpdateAAMessageCommandDto unknown = Command(aa);
            unknown.AssignedUsers.Add(new AssignedUserDto { UserId = Guid.NewGuid() });
            // The same message is updated again with an unknown id; the earlier success must not
            // affect this refusal.
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, unknown);
            Assert.False(result.IsSuccess);
            Assert.Equal("Assigned User can not be found", result.GetFirstError());
        }

        /// <summary>
        /// Mirrors the full approval test with the partner flag set to "false", so everything
        /// except the HL7 queue row should still happen.
        /// </summary>
        [Fact]
        public void TheHl7DocumentIsQueuedOnlyWhenTheLabPartnerSendsBase64Mdm()
        {
            CompositionRoot root = TestRoot.Create();
            Guid orderUid = Guid.Empty;
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                orderUid = CreateLabOrder(oc, m.PatientUid, Guid.NewGuid(), "false", out _);
            });

            UpdateAAMessageCommandDto command = Command(aa);
            command.Approved = true;
            command.ObservationOrderUid = orderUid.ToString();
            // Approval still succeeds; only the queueing is skipped.
            Assert.True(Update(root, command).IsSuccess);

            Assert.Empty(Read(root.DBContext, oc => new HL7ActionTypeObjectFactory(oc).Find("ObjectUid = {0}", aa.AttachmentGroupUid).ToList()));
        }

        /// <summary>
        /// Approves first, then sends a rejection for the same message; the second call reports
        /// success but must change nothing.
        /// </summary>
        [Fact]
        public void ADecidedAttachmentIsNotDecidedAgain()
        {
            CompositionRoot root = TestRoot.Create();
            AaMessage aa = CreateAaMessage(root.DBContext);
            UpdateAAMessageCommandDto approve = Command(aa);
            approve.Approved = true;
            Assert.True(Update(root, approve).IsSuccess);

            UpdateAAMessageCommandDto reject = Command(aa);
            reject.Rejected = true;
            Assert.True(Update(root, reject).IsSuccess);

            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                MessageAA messageAA = new MessageAAFactory(oc).FindObject(aa.MessageUid);
                // The first decision stands: still approved, not rejected.
                Assert.True(messageAA.Approved);
                Assert.False(messageAA.Rejected);
                // The attachment was never moved to the rejected folder, so its type stays null.
                Assert.Null(new AttachmentFactory(oc).FindObject(aa.AttachmentUid).AttachmentTypeUid);
                // A single note proves the second call did not add a rejection note.
                Assert.Equal("The attachment was approved.", Assert.Single(new MessageNoteFactory(oc).Find("MessageUid = {0}", aa.MessageUid)).Note);
            }
        }

        /// <summary>
        /// Null, not empty, is the signal to leave assignees and notes alone; `Command` uses an
        /// empty list, which would clear the assignees instead.
        /// </summary>
        [Fact]
        public void WithoutAnAssigneeListOrNotesTheAssigneesAndNotesStayAndTheUpdateIsSaved()
        {
            CompositionRoot root = TestRoot.Create();
            Guid assignedUser = Guid.NewGuid();
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
            {
                // One existing assignee and existing group notes, both expected to survive the
                // update unchanged.
                Assign(oc, m.MessageUid, assignedUser);
                new AttachmentGroupFactory(oc).FindObject(m.AttachmentGroupUid).Notes = "fasting";
            });

            UpdateAAMessageCommandDto command = Command(aa);
            command.AssignedUsers = null;
            command.Notes = null;
            command.Approved = true;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                Assert.Equal(assignedUser, Assert.Single(new MessageUserFactory(oc).Find("MessageUid = {0}", aa.MessageUid)).UserUid);
                Assert.Equal("fasting", new AttachmentGroupFactory(oc).FindObject(aa.AttachmentGroupUid).Notes);
                Assert.True(new MessageAAFactory(oc).FindObject(aa.MessageUid).Approved);
            }
        }

        /// <summary>
        /// The approval part of the message is deleted during setup, so the update must handle a
        /// message with no such row and still apply the strikeout and completion.
        /// </summary>
        [Fact]
        public void AMessageWithoutAnApprovalPartIsStillStruckOutAndCompleted()
        {
            CompositionRoot root = TestRoot.Create();
            // Deleting inside the callback works because the row was created in the same context
            // and nothing is saved until the callback returns.
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) => new MessageAAFactory(oc).FindObject(m.MessageUid).Delete());

            UpdateAAMessageCommandDto command = Command(aa);
            command.Strikeout = true;
            command.StrikeoutReason = "Duplicate";
            command.Status = MessageStatus.Complete;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.True(result.IsSuccess, result.GetFirstError());
            Message message = Read(root.DBContext, oc => new MessageFactory(oc).FindObject(aa.MessageUid));
            Assert.True(message.StrikeOut);
            // The header is rewritten into reason, login and a timestamp lines joined by "\n";
            // only the fixed start is compared, since the time varies.
            Assert.StartsWith("Strikeout Reason: Duplicate\nBy: jdoe\nOn: ", message.Header);
            Assert.Equal(Provider, message.CompletedByUid);
            // The completion time is checked within five minutes of now, to tolerate a slow run.
            Assert.True(DateTime.Now - message.DateCompleted < TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// The rejected folder is removed before saving, so rejection cannot move the attachment.
        /// </summary>
        [Fact]
        public void RejectingFailsAndSavesNothingWithoutARejectedFolder()
        {
            CompositionRoot root = TestRoot.Create();
            // Finds the seeded "Rejected" row by name in the setup context and deletes it; the
            // save at the end of `CreateAaMessage` commits the delete.
            AaMessage aa = CreateAaMessage(root.DBContext, (oc, m) =>
                new ListAttachmentTypeFactory(oc).FindFirst("Name = {0}", "Rejected").Delete());

            UpdateAAMessageCommandDto command = Command(aa);
            command.Rejected = true;
            CommandResult<AttachmentApprovalMessageDto> result = Update(root, command);

            Assert.False(result.IsSuccess);
            Assert.Equal("The 'Rejected' folder does not exist, so the attachment could not be moved.", result.GetFirstError());
            // The failure must leave the stored message unrejected, so no partial change is saved.
            Assert.False(Read(root.DBContext, oc => new MessageAAFactory(oc).FindObject(aa.MessageUid).Rejected));
        }

        #endregion

        #region Security access control: job

        /// <summary>
        /// The user reaches the find table grant only through nesting: the user is in one group,
        /// that group is a member of a second group, and only the second is granted.
        /// </summary>
        [Fact]
        public void TheSecurityDocumentOfAUserAnswersItsPermissionChecks()
        {
            CompositionRoot root = TestRoot.Create();
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
            {
                ListUserGroup frontDesk = Group(oc, "Front desk");
                ListUserGroup staff = Group(oc, "Staff");
                Member(oc, frontDesk.UserGroupUid, userUid, Guid.Empty);
                // A group member row with an empty user uid and the first group's uid, which makes
                // the first group a member of the second.
                Member(oc, staff.UserGroupUid, Guid.Empty, frontDesk.UserGroupUid);
                Grant(oc, userUid, Security(oc, "Reports", "Reports").SecurityUid, 1);
                // Grants bits 1 and 2 on the find table to the outer group; the assertions below
                // expect that to mean New allowed and Modify not.
                Grant(oc, staff.UserGroupUid, FindTable(oc, "Patients", "Patient", 0, "Person").FindTableUid, 1 | 2);
            });

            ISecurityAccessControl sac = Sac(root, user);

            // The document root carries the user's display name built as "last, first" from the
            // seeded person.
            Assert.Equal("Doe, Jane", sac.Xml.DocumentElement.GetAttribute("UserName"));
            // The security id is looked up in upper case, so matching is expected to ignore case.
            Assert.True(sac.GetPermission("REPORTS").Allow);
            Assert.False(sac.GetPermission("Messages").Allow);
            SecurityMask patients = sac.GetFindTablePermission("Patients");
            Assert.True(patients.New);
            Assert.False(patients.Modify);
            // A semicolon list with a space after the separator; access is granted when at least
            // one named entry is allowed, here the second one.
            Assert.True(sac.ValidateAllowAccess((Forms.IWin32Window)null, "Messages; Reports"));
            // The server check takes the same kind of list and throws when nothing is allowed;
            // passing without an exception is the assertion.
            sac.ValidateAllowAccess("Reports", (DBContext)root.DBContext);
        }

        #endregion

        #region Security access control: rules and error paths

        /// <summary>
        /// A user with no grants asks for two entries; the client check is expected to show one
        /// error box and return false.
        /// </summary>
        [Fact]
        public void DeniedAccessShowsTheSecurityErrorBoxAndIsRefused()
        {
            CompositionRoot root = TestRoot.Create();
            ISecurityAccessControl sac = Sac(root, CreateUser(root.DBContext, (oc, userUid) => { }));
            bool allowed = true;

            // The check shows a modal box, so it runs inside `RunClosingDialogs`, which answers
            // the box and collects its caption.
            List<string> dialogs = RunClosingDialogs(() => allowed = sac.ValidateAllowAccess((Forms.IWin32Window)null, "Messages;Batch"));

            Assert.False(allowed);
            // Exactly one dialog is expected, with this caption, even though two names were
            // denied.
            Assert.Equal(new[] { "Security Error" }, dialogs);
        }

        [Fact]
        public void TheServerCheckThrowsAccessDeniedWhenNoNameIsAllowed()
        {
            CompositionRoot root = TestRoot.Create();
            ISecurityAccessControl sac = Sac(root, CreateUser(root.DBContext, (oc, userUid) => { }));

            // The exception message repeats the requested list exactly as passed.
            AccessDenied denied = Assert.Throws<AccessDenied>(() => sac.ValidateAllowAccess("Messages;Batch", (DBContext)root.DBContext));

            Assert.Equal("The user does not have access to Messages;Batch", denied.Message);
        }

        /// <summary>
        /// Three entries test how the loader filters: a plain one, one marked as login security,
        /// and one requiring identity verification.
        /// </summary>
        [Fact]
        public void LoginAndIdentityVerificationChooseTheLoadedEntries()
        {
            CompositionRoot root = TestRoot.Create();
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
            {
                Grant(oc, userUid, Security(oc, "Reports", "Reports").SecurityUid, 1);
                ListSecurity signOn = Security(oc, "SignOn", "Sign on");
                signOn.IsLoginSecurity = true;
                Grant(oc, userUid, signOn.SecurityUid, 1);
                ListSecurity controlledSubstances = Security(oc, "EPCS", "Controlled substance prescribing");
                controlledSubstances.RequiresIdentityVerification = true;
                Grant(oc, userUid, controlledSubstances.SecurityUid, 1);
            });

            ISecurityAccessControl regular = Sac(root, user);
            Assert.True(regular.GetPermission("Reports").Allow);
            Assert.True(regular.GetPermission("SignOn").Allow);
            // A normal load includes plain and login entries but leaves out the identity
            // verification entry.
            Assert.False(regular.GetPermission("EPCS").Allow);

            ISecurityAccessControl login = Sac(root, user, login: true);
            Assert.True(login.GetPermission("SignOn").Allow);
            // With the login flag set, only login entries are loaded, so the plain grant is
            // missing.
            Assert.False(login.GetPermission("Reports").Allow);

            // Setting the verification flag makes the identity verification entry allowed.
            Assert.True(Sac(root, user, identityVerified: true).GetPermission("EPCS").Allow);
        }

        /// <summary>
        /// Message permission is built from grants scoped to the message's recipients; a grant
        /// scoped to anyone else is ignored.
        /// </summary>
        [Fact]
        public void MessagePermissionJoinsTheGrantsOfTheRecipientsAndEveryone()
        {
            CompositionRoot root = TestRoot.Create();
            Guid colleague = Guid.NewGuid();
            Guid group = Guid.NewGuid();
            Guid messageUid = Guid.Empty;
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
            {
                // Each grant is scoped with `ParentObjectUid` to one recipient; bit 8 is scoped to
                // a random uid that is not on the message.
                Grant(oc, userUid, SystemGuid.MessageSecurityUid, 1, colleague);
                Grant(oc, userUid, SystemGuid.MessageSecurityUid, 4, group);
                Grant(oc, userUid, SystemGuid.MessageSecurityUid, 8, Guid.NewGuid());
                Message message = new MessageFactory(oc).CreateObject();
                message.AddAssignedToUserOrGroup(colleague, true);
                message.AddAssignedToUserOrGroup(group, false);
                // Everyone is added as a recipient with no grant made here.
                message.AddAssignedToUserOrGroup(SystemGuid.Everyone, false);
                messageUid = message.MessageUid;
            });

            ISecurityAccessControl sac = Sac(root, user);

            using (ObjectContext oc = root.DBContext.GetObjectContext("check", true))
            {
                // Expected 1|4|128 = 133: 1 from the colleague, 4 from the group, 8 left out
                // because its scope is not a recipient, and 128, which no grant here sets, added
                // by the service with Everyone among the recipients.
                Assert.Equal(1 | 4 | 128, sac.GetMessagePermission(new MessageFactory(oc).FindObject(messageUid)).Mask);
            }
        }

        /// <summary>
        /// Batch rights depend on the owner: 1|2|4|8 is the general grant, and bit 4 is also
        /// granted for one owner only.
        /// </summary>
        [Fact]
        public void AnotherOwnersBatchKeepsOnlyTheGeneralBitsWithoutAnOwnerGrant()
        {
            CompositionRoot root = TestRoot.Create();
            Guid grantedOwner = Guid.NewGuid();
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
            {
                Grant(oc, userUid, SystemGuid.BatchSecurityUid, 1 | 2 | 4 | 8);
                Grant(oc, userUid, SystemGuid.BatchOwnerDataSecurityUid, 4, grantedOwner);
            });

            ISecurityAccessControl sac = Sac(root, user);

            // A batch of an owner with no owner grant loses bit 4: 1|2|4|8 = 15 becomes 1|2|8 =
            // 11.
            Assert.Equal(1 | 2 | 8, sac.GetARBatchSecurityMask(Guid.NewGuid(), user).Mask);
            Assert.Equal(1 | 2 | 4 | 8, sac.GetARBatchSecurityMask(grantedOwner, user).Mask);
            // The user's own batch keeps all four bits without any owner grant.
            Assert.Equal(1 | 2 | 4 | 8, sac.GetARBatchSecurityMask(user, user).Mask);
        }

        /// <summary>
        /// Bits 1|2 on the find table give the first request; the second call also sets its second
        /// flag, needs a right those bits do not give, and is refused.
        /// </summary>
        [Fact]
        public void FindTableChecksStopAtTheFirstMissingRightAndAnUnknownTableIsADeveloperError()
        {
            CompositionRoot root = TestRoot.Create();
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
                Grant(oc, userUid, FindTable(oc, "Patients", "Patient", 0, "Person").FindTableUid, 1 | 2));

            ISecurityAccessControl sac = Sac(root, user);

            Assert.True(sac.ValidateFindTablePermssion(null, "Patients", true, false, false, true));
            Assert.False(sac.ValidateFindTablePermssion(null, "Patients", true, true, false, true));
            // An id with no find table row is treated as a programming mistake and throws, rather
            // than returning false.
            Assert.Throws<DeveloperException>(() => sac.ValidateFindTablePermssion(null, "Unknown", true, false, false, true));
        }

        /// <summary>
        /// A grant scoped to one site applies only there, and a security group's stored mask is
        /// returned as is.
        /// </summary>
        [Fact]
        public void ScopedGrantsAndSecurityGroupMasks()
        {
            CompositionRoot root = TestRoot.Create();
            Guid site = Guid.NewGuid();
            Guid securityGroupUid = Guid.Empty;
            Guid user = CreateUser(root.DBContext, (oc, userUid) =>
            {
                // The fifth argument scopes the grant; `IsSecurityAllowed` with any other scope
                // uid is expected to say no.
                Grant(oc, userUid, Security(oc, "Reports", "Reports").SecurityUid, 1, site);
                ListSecurityGroup securityGroup = new ListSecurityGroupFactory(oc).CreateObject();
                securityGroup.Name = "Billing";
                // A mask of 6 on the group; the test expects the same value back by group uid, and
                // 0 for an unknown uid rather than an exception.
                securityGroup.Permission = new SecurityMask(6);
                securityGroupUid = securityGroup.SecurityGroupUid;
            });

            ISecurityAccessControl sac = Sac(root, user);

            Assert.True(sac.IsSecurityAllowed("Reports", site));
            Assert.False(sac.IsSecurityAllowed("Reports", Guid.NewGuid()));
            Assert.Equal(6, sac.GetSecurityGroupMask(securityGroupUid).Mask);
            Assert.Equal(0, sac.GetSecurityGroupMask(Guid.NewGuid()).Mask);
        }

        #endregion

        #region Import and export of customizations: job

        /// <summary>
        /// Round trip between two roots: the layout is exported from the first and imported into
        /// the second, with the rows it depends on.
        /// </summary>
        [Fact]
        public void ExportsAFormLayoutWithItsCustomizationsAndImportsItIntoAnotherDatabase()
        {
            CompositionRoot source = TestRoot.Create();
            Guid location = Guid.NewGuid();
            // Uids are kept so the target database can be searched for the same keys; import is
            // expected to keep the source uids.
            Guid layoutUid, controlGroupUid, hobbiesUid;
            string layoutData;
            using (ObjectContext oc = source.DBContext.GetObjectContext("setup", true))
            {
                controlGroupUid = new ListUserDefinedControlGroupFactory(oc).CreateObject().UserDefinedControlGroupUid;
                // A user-defined find table backed by user-defined data rows; the layout refers to
                // it by its id "Hobbies".
                hobbiesUid = FindTable(oc, "Hobbies", "Hobby", 1, "ListUserDefinedData").FindTableUid;
                new ListUserDefinedDataFactory(oc).CreateObject().FindTableUid = hobbiesUid;
                new ListUserDefinedDataFactory(oc).CreateObject().FindTableUid = hobbiesUid;
                ListFormLayout layout = new ListFormLayoutFactory(oc).CreateObject();
                layout.Name = "Intake";
                layout.Data = layoutData = LayoutData(controlGroupUid, "Hobbies");
                layoutUid = layout.FormLayoutUid;
                // Rows must be saved before export, since the export reads them through its own
                // context.
                oc.SaveChanges();
            }

            // The location uid is written into the export and must match the one passed to
            // `Import`, or the import is refused.
            string xml = (string)source.GetInstance<ImportExport>().Export((DBContext)source.DBContext, "ListFormLayout", layoutUid, "FormLayouts", location, false);
            CompositionRoot target = TestRoot.Create();
            object imported = target.GetInstance<ImportExport>().Import((DBContext)target.DBContext, "FormLayouts", location, xml);

            // Import returns the root object's uid, which equals the source layout's uid.
            Assert.Equal(layoutUid, (Guid)imported);
            using (ObjectContext oc = target.DBContext.GetObjectContext("check", true))
            {
                ListFormLayout layout = new ListFormLayoutFactory(oc).FindObject(layoutUid);
                Assert.Equal("Intake", layout.Name);
                Assert.Equal(layoutData, layout.Data);
                Assert.NotNull(new ListUserDefinedControlGroupFactory(oc).FindObject(controlGroupUid));
                ListFindTable hobbies = new ListFindTableFactory(oc).FindObject(hobbiesUid);
                Assert.Equal(1, hobbies.UserDefined);
                Assert.Equal("ListUserDefinedData", hobbies.BusinessObject);
                // The find table arrives with its business object but with no edit business
                // object, since none was set at the source.
                Assert.Null(hobbies.EditBusinessObject);
                // Both data rows of the find table came along with it, so export follows a find
                // table to its rows.
                Assert.Equal(2, new ListUserDefinedDataFactory(oc).Find("FindTableUid = {0}", hobbiesUid).Count);
            }
        }

        #endregion

        #region Import and export of customizations: rules and error paths

        /// <summary>
        /// The layout names four ids: one with no find table, one system table (user-defined 0),
        /// one user-defined view and one user-defined data table.
        /// </summary>
        [Fact]
        public void AFormLayoutExportGoesOnPastMissingSystemAndViewFindTables()
        {
            CompositionRoot root = TestRoot.Create();
            Guid layoutUid, staffUid, patientsUid, hobbiesUid;
            using (ObjectContext oc = root.DBContext.GetObjectContext("setup", true))
            {
                patientsUid = FindTable(oc, "Patients", "Patient", 0, "Person").FindTableUid;
                staffUid = FindTable(oc, "Staff", "Staff", 1, "ViewFindUserAndUserGroup").FindTableUid;
                hobbiesUid = FindTable(oc, "Hobbies", "Hobby", 1, "ListUserDefinedData").FindTableUid;
                ListFormLayout layout = new ListFormLayoutFactory(oc).CreateObject();
                // An empty control group uid is used because this test only reads the exported
                // find tables.
                layout.Data = LayoutData(Guid.Empty, "Missing", "Patients", "Staff", "Hobbies");
                layoutUid = layout.FormLayoutUid;
                oc.SaveChanges();
            }

            // Export must finish despite the unknown "Missing" id; `Elements` keeps only the find
            // table elements.
            List<Guid> exported = Elements(root.GetInstance<ImportExport>().Export((DBContext)root.DBContext, "ListFormLayout", layoutUid, "FormLayouts", Guid.NewGuid(), false), "ListFindTable");

            Assert.Contains(staffUid, exported);
            Assert.Contains(hobbiesUid, exported);
            // System find tables are left out of the export, while the user-defined view and data
            // tables are kept.
            Assert.DoesNotContain(patientsUid, exported);
        }

        /// <summary>
        /// The object name carries a query after the colon, and a null uid asks for every match.
        /// </summary>
        [Fact]
        public void ExportingAllObjectsTakesTheUserDefinedOnesThatMatchTheQuery()
        {
            CompositionRoot root = TestRoot.Create();
            Guid patientsUid, hobbiesUid, petsUid;
            using (ObjectContext oc = root.DBContext.GetObjectContext("setup", true))
            {
                patientsUid = FindTable(oc, "Patients", "Patient", 0, "Person").FindTableUid;
                hobbiesUid = FindTable(oc, "Hobbies", "Hobby", 1, "ListUserDefinedData").FindTableUid;
                petsUid = FindTable(oc, "Pets", "Pet", 1, "ListUserDefinedData").FindTableUid;
                oc.SaveChanges();
            }
            ImportExport importExport = root.GetInstance<ImportExport>();

            // With the last argument false, only user-defined matches are exported, so only the
            // Hobbies row is expected.
            List<Guid> userDefined = Elements(importExport.Export((DBContext)root.DBContext, "ListFindTable:Name != 'Pet'", Guid.Empty, "FindTables", Guid.NewGuid(), false), "ListFindTable");
            // With true, system tables join the result, but the query still removes Pets.
            List<Guid> all = Elements(importExport.Export((DBContext)root.DBContext, "ListFindTable:Name != 'Pet'", Guid.Empty, "FindTables", Guid.NewGuid(), true), "ListFindTable");

            Assert.Equal(new[] { hobbiesUid }, userDefined);
            Assert.Contains(hobbiesUid, all);
            Assert.Contains(patientsUid, all);
            Assert.DoesNotContain(petsUid, all);
        }

        /// <summary>
        /// A find table's export list starting with "~;" names parents to leave out; its uid is
        /// passed in the location argument of `Export`.
        /// </summary>
        [Fact]
        public void AnExcludeListLeavesOutTheParentsItNames()
        {
            CompositionRoot root = TestRoot.Create();
            Guid groupUid, typeUid, excludesTypes, excludesPersons;
            using (ObjectContext oc = root.DBContext.GetObjectContext("setup", true))
            {
                ListAttachmentType type = new ListAttachmentTypeFactory(oc).CreateObject();
                typeUid = type.AttachmentTypeUid;
                AttachmentGroup group = new AttachmentGroupFactory(oc).CreateObject();
                group.AttachmentTypeUid = typeUid;
                groupUid = group.AttachmentGroupUid;
                ListFindTable types = FindTable(oc, "Groups", "Group", 1, "AttachmentGroup");
                // Excludes the attachment type, which the group refers to through its type uid.
                types.ExportBusinessObjectList = "~;ListAttachmentType";
                excludesTypes = types.FindTableUid;
                ListFindTable persons = FindTable(oc, "Groups2", "Group", 1, "AttachmentGroup");
                // Excludes a type the group does not use, so the attachment type is still
                // exported.
                persons.ExportBusinessObjectList = "~;Person";
                excludesPersons = persons.FindTableUid;
                oc.SaveChanges();
            }
            ImportExport importExport = root.GetInstance<ImportExport>();

            // Same group, different exclude list: the type is absent in the first export and
            // present in the second.
            Assert.Empty(Elements(importExport.Export((DBContext)root.DBContext, "AttachmentGroup", groupUid, "Groups", excludesTypes, true), "ListAttachmentType"));
            Assert.Equal(new[] { typeUid }, Elements(importExport.Export((DBContext)root.DBContext, "AttachmentGroup", groupUid, "Groups", excludesPersons, true), "ListAttachmentType"));
        }

        /// <summary>
        /// `ExportGeneric` writes only the requested object, not the control group and find table
        /// it refers to.
        /// </summary>
        [Fact]
        public void ExportGenericWritesTheObjectAlone()
        {
            CompositionRoot root = TestRoot.Create();
            Guid layoutUid;
            using (ObjectContext oc = root.DBContext.GetObjectContext("setup", true))
            {
                Guid controlGroupUid = new ListUserDefinedControlGroupFactory(oc).CreateObject().UserDefinedControlGroupUid;
                FindTable(oc, "Hobbies", "Hobby", 1, "ListUserDefinedData");
                ListFormLayout layout = new ListFormLayoutFactory(oc).CreateObject();
                layout.Data = LayoutData(controlGroupUid, "Hobbies");
                layoutUid = layout.FormLayoutUid;
                oc.SaveChanges();
            }

            var doc = new XmlDocument();
            doc.LoadXml((string)root.GetInstance<ImportExport>().ExportGeneric((DBContext)root.DBContext, "ListFormLayout", layoutUid, "FormLayouts", Guid.NewGuid(), false));

            // `Assert.Single` fails if the dependencies that `Export` adds had been written.
            XmlElement only = Assert.Single(doc.DocumentElement.ChildNodes.Cast<XmlElement>());
            Assert.Equal("ListFormLayout", only.Name);
            Assert.Equal(layoutUid, new Guid(only.GetAttribute("uid")));
        }

        /// <summary>
        /// Two refusals: text that is not XML, and a document whose object name does not match the
        /// one passed to `Import`.
        /// </summary>
        [Fact]
        public void ImportRefusesFilesThatAreNotXmlOrComeFromAnotherLocation()
        {
            CompositionRoot root = TestRoot.Create();
            ImportExport importExport = root.GetInstance<ImportExport>();
            Guid location = Guid.NewGuid();
            // A well-formed document with the right location, so the second refusal is due to the
            // object name "Grids" only.
            string xml = "<FormLayouts uid=\"" + location + "\"><ListFormLayout uid=\"" + Guid.NewGuid() + "\" Name=\"Intake\" /></FormLayouts>";

            ImportExportException notXml = Assert.Throws<ImportExportException>(() => importExport.Import((DBContext)root.DBContext, "FormLayouts", location, "not xml"));
            ImportExportException elsewhere = Assert.Throws<ImportExportException>(() => importExport.Import((DBContext)root.DBContext, "Grids", location, xml));

            Assert.Equal("The selected file was not a valid XML file", notXml.Message);
            // Only the start of the message is fixed; the rest varies.
            Assert.StartsWith("This item cannot be imported from this location", elsewhere.Message);
        }

        #endregion

        #region Helpers

        /// <summary>The uids of an import/export document's elements of one entity.</summary>
        private static List<Guid> Elements(object exported, string entity)
        {
            // The root element is the export's container; its child elements are the exported
            // objects, each with a `uid` attribute.
            var doc = new XmlDocument();
            doc.LoadXml((string)exported);
            // `Cast<XmlElement>` throws if the root holds a non-element child such as a comment or
            // text node.
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>()
                .Where(e => e.Name == entity)
                .Select(e => new Guid(e.GetAttribute("uid")))
                .ToList();
        }

        /// <summary>Form layout data: a user-defined control group holding a find text control per find table id.</summary>
        private static string LayoutData(Guid controlGroupUid, params string[] findTableIds)
        {
            // The ids are inserted without escaping, so they must not contain characters that XML
            // treats as markup.
            return "<udc uid=\"" + controlGroupUid + "\">"
                + string.Concat(findTableIds.Select(id => "<Object type=\"" + FindTextControl + "\"><Property name=\"FindTableName\">" + id + "</Property></Object>"))
                + "</udc>";
        }

        /// <summary>
        /// Created in the caller's context and not saved here; the caller's `SaveChanges` stores it
        /// with the other rows.
        /// </summary>
        private static ListFindTable FindTable(ObjectContext oc, string id, string name, int userDefined, string businessObject)
        {
            // `userDefined` takes 0 for a system table and 1 for a user-defined one in these
            // tests, and export and import treat the two differently.
            ListFindTable findTable = new ListFindTableFactory(oc).CreateObject();
            findTable.Id = id;
            findTable.Name = name;
            findTable.UserDefined = userDefined;
            findTable.BusinessObject = businessObject;
            return findTable;
        }

        /// <summary>A user (person "Doe, Jane") and the rows grants makes, saved.</summary>
        private static Guid CreateUser(IDBContext db, Action<ObjectContext, Guid> grants)
        {
            // The callback runs before the single save, so its grants, groups and memberships are
            // committed with the person.
            using (ObjectContext oc = db.GetObjectContext("setup", true))
            {
                Person person = ChartData.NewPerson(oc, "Jane", "Doe");
                grants(oc, person.PersonUid);
                oc.SaveChanges();
                // The person uid doubles as the user uid in grants, memberships and loader calls.
                return person.PersonUid;
            }
        }

        /// <summary>
        /// Each call loads the document again from the database, so grants saved before the call
        /// are visible.
        /// </summary>
        private static ISecurityAccessControl Sac(CompositionRoot root, Guid userUid, bool login = false, bool identityVerified = false)
        {
            // The two flags pass straight to the loader, which uses them to pick login-only or
            // identity-verified entries.
            return new SecurityAccessControl(root.GetInstance<SecurityAccessControlLoader>().GetSAC(root.DBContext, userUid, login, identityVerified));
        }

        private static void Grant(ObjectContext oc, Guid userOrGroupUid, Guid securityUid, int permission, Guid parentObjectUid = default(Guid))
        {
            // Creates one access row in the caller's context; nothing is saved until the caller
            // saves.
            AccessControl accessControl = new AccessControlFactory(oc).CreateObject();
            accessControl.UserOrGroupUid = userOrGroupUid;
            accessControl.SecurityUid = securityUid;
            // The object uid repeats the security uid, so the grant is on the security entry
            // itself.
            accessControl.ObjectUid = securityUid;
            // Empty by default, which makes the grant unscoped; a uid scopes it to one site,
            // recipient or owner.
            accessControl.ParentObjectUid = parentObjectUid;
            accessControl.ObjectName = "Granted";
            // The mask is stored as passed; bits combine with `|`, as in 1|2.
            accessControl.Permission = permission;
        }

        private static ListSecurity Security(ObjectContext oc, string id, string name)
        {
            // `id` is the key the permission lookups use, and `name` is only a label.
            ListSecurity security = new ListSecurityFactory(oc).CreateObject();
            security.Id = id;
            security.Name = name;
            return security;
        }

        private static ListUserGroup Group(ObjectContext oc, string name)
        {
            ListUserGroup group = new ListUserGroupFactory(oc).CreateObject();
            group.Name = name;
            return group;
        }

        /// <summary>
        /// Exactly one of the two member uids is expected to be set, with the other Guid.Empty, to
        /// add either a user or a group.
        /// </summary>
        private static void Member(ObjectContext oc, Guid groupUid, Guid memberUserUid, Guid memberGroupUid)
        {
            UserGroupMember member = new UserGroupMemberFactory(oc).CreateObject();
            member.UserGroupUid = groupUid;
            member.MemberUserUid = memberUserUid;
            member.MemberUserGroupUid = memberGroupUid;
        }

        /// <summary>The uids of an attachment approval message made by <see cref="CreateAaMessage"/>.</summary>
        private sealed class AaMessage
        {
            /// <summary>
            /// Filled by `CreateAaMessage`; the unknown message test sets only this field and
            /// leaves the rest empty.
            /// </summary>
            public Guid MessageUid;
            public Guid PatientUid;
            public Guid AttachmentGroupUid;
            public Guid RelAttachmentGroupUid;
            public Guid AttachmentUid;
        }

        /// <summary>
        /// An attachment approval message for a patient's scanned document (one PDF attachment in a
        /// group linked to the patient), with what more adds, saved.
        /// </summary>
        private static AaMessage CreateAaMessage(IDBContext db, Action<ObjectContext, AaMessage> more = null)
        {
            // All rows are created in one setup context and saved together after the callback
            // runs.
            var aa = new AaMessage();
            using (ObjectContext oc = db.GetObjectContext("setup", true))
            {
                Person patient = new PersonFactory(oc).CreateObject();
                patient.LastName = "Patient";
                AttachmentGroup group = new AttachmentGroupFactory(oc).CreateObject();
                group.Name = "Scan";
                Attachment attachment = new AttachmentFactory(oc).CreateObject();
                attachment.AttachmentGroupUid = group.AttachmentGroupUid;
                attachment.FileName = "scan";
                // The ".pdf" extension is what the approval test expects to survive the rename.
                attachment.FileExtension = ".pdf";
                // The link joins the group to the patient; approval and referral tests later add
                // order, visit or referral uids to it.
                RelAttachmentGroup link = new RelAttachmentGroupFactory(oc).CreateObject();
                link.AttachmentGroupUid = group.AttachmentGroupUid;
                link.PersonUid = patient.PersonUid;
                Message message = new MessageFactory(oc).CreateObject();
                message.PersonUid = patient.PersonUid;
                message.Header = "Scanned document";
                // The message XML names the attachment group, so the service can find the group
                // from the message.
                message.MessageXML = "<MESSAGE><ATTACHMENTGROUP>" + group.AttachmentGroupUid + "</ATTACHMENTGROUP></MESSAGE>";
                // The approval row shares the message's uid as its key and points at the link.
                new MessageAAFactory(oc).CreateObject(message.MessageUid).RelAttachmentGroupUid = link.RelAttachmentGroupUid;

                aa.MessageUid = message.MessageUid;
                aa.PatientUid = patient.PersonUid;
                aa.AttachmentGroupUid = group.AttachmentGroupUid;
                aa.RelAttachmentGroupUid = link.RelAttachmentGroupUid;
                aa.AttachmentUid = attachment.AttachmentUid;
                // Invoked after the uids are filled, so the callback can use them, and before the
                // save, so its changes are committed in the same batch or can remove rows made
                // above.
                more?.Invoke(oc, aa);
                oc.SaveChanges();
            }
            return aa;
        }

        /// <summary>
        /// A lab order of a visit in a case of the given phase, at a laboratory whose HL7 partner
        /// has sendBase64MDM set to the given text and sends MDM^T02 (another message is not sent).
        /// </summary>
        private static Guid CreateLabOrder(ObjectContext oc, Guid patientUid, Guid casePhaseUid, string sendBase64Mdm, out Guid visitUid)
        {
            // Case, visit and order are chained so that the service can reach the case phase from
            // the order through the visit.
            PatientCase patientCase = new PatientCaseFactory(oc).CreateObject();
            patientCase.PatientUid = patientUid;
            patientCase.CaseTypePhaseUid = casePhaseUid;
            Visit visit = new VisitFactory(oc).CreateObject();
            visit.PatientUid = patientUid;
            visit.PatientCaseUid = patientCase.PatientCaseUid;
            visitUid = visit.VisitUid;
            ListLaboratory laboratory = new ListLaboratoryFactory(oc).CreateObject();
            laboratory.Name = "Acme Lab";
            // The laboratory and the partner share the same external id, which is how the partner
            // for the order is found.
            laboratory.ExternalID = "ACME";
            ObservationOrder order = new ObservationOrderFactory(oc).CreateObject();
            order.VisitUid = visit.VisitUid;
            order.LaboratoryUid = laboratory.LaboratoryUid;
            // Starting result status, compared with the status expected after approval.
            order.ResultStatusID = 3;
            HL7Partner partner = new HL7PartnerFactory(oc).CreateObject();
            partner.ExternalId = "ACME";
            // The flag is written as text into the partner's settings XML, so callers pass "true"
            // or "false".
            partner.TransmissionSettings = "<Settings sendBase64MDM=\"" + sendBase64Mdm + "\" />";
            HL7PartnerMessage mdm = new HL7PartnerMessageFactory(oc).CreateObject();
            mdm.HL7PartnerUid = partner.HL7PartnerUid;
            // Only this partner message is marked to send; the next one leaves `Send` unset.
            mdm.Send = 1;
            mdm.SendFunction = "MDM^T02";
            HL7PartnerMessage notSent = new HL7PartnerMessageFactory(oc).CreateObject();
            notSent.HL7PartnerUid = partner.HL7PartnerUid;
            notSent.SendFunction = "ORU^R01";
            // Nothing is saved here; the rows go in with the caller's save.
            return order.ObservationOrderUid;
        }

        private static void Assign(ObjectContext oc, Guid messageUid, Guid userUid)
        {
            // Assigns a user only; the group uid is left unset.
            MessageUser messageUser = new MessageUserFactory(oc).CreateObject();
            messageUser.MessageUid = messageUid;
            messageUser.UserUid = userUid;
        }

        private static UpdateAAMessageCommandDto Command(AaMessage aa)
        {
            // Defaults shared by every test: message id, provider, open status, notes "Reviewed"
            // and an empty assignee list, which replaces assignees with none unless the test adds
            // some.
            return new UpdateAAMessageCommandDto
            {
                Id = aa.MessageUid,
                ApproveProviderUid = Provider,
                Status = MessageStatus.Open,
                Notes = "Reviewed",
                AssignedUsers = new List<AssignedUserDto>()
            };
        }

        private static CommandResult<AttachmentApprovalMessageDto> Update(CompositionRoot root, UpdateAAMessageCommandDto command)
        {
            // Each update gets its own context, disposed after the call, so the tests then read
            // the results through a new context.
            using (ObjectContext oc = root.DBContext.GetObjectContext("update", true))
            {
                // The result is returned to the test after the context is disposed, so its value
                // must not need the context.
                return root.GetInstance<IAttachmentApprovalMesageService>().UpdateMessageAA(oc, command, User);
            }
        }

        private static T Read<T>(IDBContext db, Func<ObjectContext, T> read)
        {
            // A separate read context per call, so it sees only what earlier contexts saved.
            using (ObjectContext oc = db.GetObjectContext("check", true))
            {
                return read(oc);
            }
        }

        /// <summary>
        /// Runs action and answers every dialog it opens, returning their captions. A WinForms
        /// timer on this thread ticks inside the dialog's modal loop and answers it; should that
        /// fail, a watchdog thread answers the open dialogs from outside and at last aborts the
        /// call, so a test never hangs. The thread's synchronization context is put back after.
        /// </summary>
        private static List<string> RunClosingDialogs(Action action)
        {
            // Captions are collected once per form, however often that form is answered.
            var captions = new List<string>();
            var answered = new List<Forms.Form>();
            // Open forms plus the active form, with nulls and duplicates removed, since a modal
            // box may appear in one list and not the other.
            List<Forms.Form> OpenDialogs()
            {
                return Forms.Application.OpenForms.Cast<Forms.Form>()
                    .Concat(new[] { Forms.Form.ActiveForm })
                    .Where(f => f != null)
                    .Distinct()
                    .ToList();
            }
            // Records the form under the lock, then sets its result, which closes a modal dialog.
            void Answer(Forms.Form form)
            {
                // The lock guards the lists, which the final copy also reads under the same lock.
                lock (answered)
                {
                    if (!answered.Contains(form))
                    {
                        answered.Add(form);
                        captions.Add(form.Text);
                    }
                }
                form.DialogResult = Forms.DialogResult.OK;
            }

            // Kept so the watchdog can abort the thread that runs the action.
            Thread caller = Thread.CurrentThread;
            var finished = new ManualResetEvent(false);
            // The watchdog gives the action 20 seconds; on time it returns at once.
            var watchdog = new Thread(() =>
            {
                if (finished.WaitOne(TimeSpan.FromSeconds(20)))
                {
                    return;
                }
                // After the first timeout it marshals `Answer` onto each open form's own thread,
                // since a form may only be touched from the thread that owns it.
                foreach (Forms.Form form in OpenDialogs())
                {
                    form.BeginInvoke((Forms.MethodInvoker)(() => Answer(form)));
                }
                // If the action still has not ended after another 20 seconds, the caller is
                // aborted, so a test fails by timeout instead of hanging.
                if (!finished.WaitOne(TimeSpan.FromSeconds(20)))
                {
                    caller.Abort();
                }
            }) { IsBackground = true };

            // Saved because WinForms may set its own context on this thread while dialogs are
            // shown; it is put back at the end so later tests on the thread are unaffected.
            SynchronizationContext context = SynchronizationContext.Current;
            try
            {
                // DoEvents gives this thread its message queue, which the timer is attached to.
                Forms.Application.DoEvents();
                // Ticks every 100 milliseconds; the modal loop of a dialog shown by the action
                // keeps pumping this thread's messages, so the timer still fires.
                using (var timer = new Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        // Only forms on this thread are answered here; `InvokeRequired` true means
                        // another thread owns the form, which is left to the watchdog.
                        foreach (Forms.Form form in OpenDialogs().Where(f => !f.InvokeRequired))
                        {
                            Answer(form);
                        }
                    };
                    // The timer starts before the action so the first dialog is answered within
                    // about one tick.
                    timer.Start();
                    watchdog.Start();
                    try
                    {
                        // Runs the action on this thread, so any dialog it opens is modal on this
                        // thread.
                        action();
                    }
                    catch (ThreadAbortException)
                    {
                        // `ResetAbort` cancels the abort so the thread can go on and report a
                        // timeout in its place.
                        Thread.ResetAbort();
                        throw new TimeoutException("A dialog stayed open.");
                    }
                    finally
                    {
                        // Signals the watchdog so it returns without acting, then stops the timer
                        // before it is disposed.
                        finished.Set();
                        timer.Stop();
                    }
                }
            }
            finally
            {
                // Runs even when the action throws, so the saved context is always put back.
                SynchronizationContext.SetSynchronizationContext(context);
            }
            // A copy is returned under the lock, so a late `Answer` from the watchdog cannot
            // change the list the caller holds.
            lock (answered)
            {
                return new List<string>(captions);
            }
        }

        #endregion
    }
}
