/*
 * Maps a row holding the comment sections of a visit note onto a typed entity and provides its
 * factory. A visit can have several such rows through VisitUid. Visit.GetLastVisitComment chooses
 * among them by DisplayOrder, then by LastModifiedDate.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The comment sections of a visit note. Each section is kept as RTF and, in the ...HTML
    /// columns, as HTML.
    /// </summary>
    public partial class VisitComment : EntityObject
    {
        public VisitComment(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid VisitCommentUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Visit.GetLastVisitComment treats the highest DisplayOrder as the latest comment, so a
        /// newer row needs a higher value than the visit's existing rows.
        /// </summary>
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Second sort key in Visit.GetLastVisitComment, used when DisplayOrder values tie.
        /// </summary>
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// RTF section columns. Only these sections have an RTF form. Hpi, DST, Physician, Plan,
        /// EduForm, Vital, Visit, General and the confidential note exist only as HTML below.
        /// </summary>
        public string CCComment { get => Get<string>(); set => Set(value); }
        public string RosComment { get => Get<string>(); set => Set(value); }
        public string PEComment { get => Get<string>(); set => Set(value); }
        public string DXComment { get => Get<string>(); set => Set(value); }
        public string RXComment { get => Get<string>(); set => Set(value); }
        public string SPComment { get => Get<string>(); set => Set(value); }
        public string SOComment { get => Get<string>(); set => Set(value); }
        public string PatientInstruction { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Nothing here keeps a section's RTF and HTML columns in step; each is set on its own.
        /// </summary>
        public string CCCommentHTML { get => Get<string>(); set => Set(value); }
        public string HpiCommentHTML { get => Get<string>(); set => Set(value); }
        public string RosCommentHTML { get => Get<string>(); set => Set(value); }
        public string PECommentHTML { get => Get<string>(); set => Set(value); }
        public string DXCommentHTML { get => Get<string>(); set => Set(value); }
        public string DSTCommentHTML { get => Get<string>(); set => Set(value); }
        public string RXCommentHTML { get => Get<string>(); set => Set(value); }
        public string SPCommentHTML { get => Get<string>(); set => Set(value); }
        public string SOCommentHTML { get => Get<string>(); set => Set(value); }
        public string PhysicianCommentHTML { get => Get<string>(); set => Set(value); }
        public string PlanCommentHTML { get => Get<string>(); set => Set(value); }
        public string EduFormCommentHTML { get => Get<string>(); set => Set(value); }
        public string PatientInstructionHTML { get => Get<string>(); set => Set(value); }
        public string VitalCommentHTML { get => Get<string>(); set => Set(value); }
        public string VisitCommentHTML { get => Get<string>(); set => Set(value); }
        public string GeneralCommentHTML { get => Get<string>(); set => Set(value); }
        /// <summary>A note that only its author (LastModifiedByUid) sees printed.</summary>
        public string ConfidentialNoteHTML { get => Get<string>(); set => Set(value); }
    }

    public class VisitCommentFactory : ObjectFactory<VisitComment>
    {
        public VisitCommentFactory(ObjectContext context) : base(context) { }
    }
}
