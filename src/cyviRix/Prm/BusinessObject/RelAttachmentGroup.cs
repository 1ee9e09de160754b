/*
 * Links one attachment group to its owner through uid columns, one for each kind of owner: person,
 * responsible party, visit, order, provider relationship and referral. Related objects are
 * resolved for the group, person, responsible party and visit; the order, relationship and
 * referral stay as uids. Attachments goes through the group and returns a new empty list when no
 * group is found, so callers need no null check, though adding to that empty list stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Links an attachment group to what it belongs to: a person, a responsible party, a visit, an
    /// order, a referral or a provider relationship.
    /// </summary>
    public partial class RelAttachmentGroup : EntityObject
    {
        public RelAttachmentGroup(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelAttachmentGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid AttachmentGroupUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Any of these owner uids may be set; this class does not enforce which, or how many.
        /// </summary>
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObservationOrderUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientProviderRelationshipUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientReferralUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// Attachments depends on this lookup and treats a null result as no attachments.
        /// </summary>
        public AttachmentGroup AttachmentGroup => GetRelated<AttachmentGroup>("AttachmentGroupUid");
        public Person Person => GetRelated<Person>("PersonUid");
        public AccountResponsibleParty AccountResponsibleParty => GetRelated<AccountResponsibleParty>("AccountResponsiblePartyUid");
        public Visit Visit => GetRelated<Visit>("VisitUid");

        /// <summary>
        /// The attachments of the linked group.
        /// </summary>
        public IList<Attachment> Attachments => (IList<Attachment>)AttachmentGroup?.AttachmentAttachmentGroup ?? new List<Attachment>();
    }

    public class RelAttachmentGroupFactory : ObjectFactory<RelAttachmentGroup>
    {
        public RelAttachmentGroupFactory(ObjectContext context) : base(context) { }
    }
}
