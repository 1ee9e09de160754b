/*
 * Maps a patient's dated history comment with its active and inactive dates and who changed it
 * last and when. PatientHistoryCommentFactory creates these objects for an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An RTF comment on a patient's history, in effect from ActiveDate until InactiveDate.
    /// </summary>
    public partial class PatientHistoryComment : EntityObject
    {
        public PatientHistoryComment(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientHistoryCommentUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Holds RTF text. StringConverts.ConvertRtfToHtml followed by ConvertHtmlToText can turn
        /// it into plain text, and null or empty input gives an empty string at each step.
        /// </summary>
        public string Comment { get => Get<string>(); set => Set(value); }
        public NeoDate ActiveDate { get => Get<NeoDate>(); set => Set(value); }
        public NeoDate InactiveDate { get => Get<NeoDate>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    public class PatientHistoryCommentFactory : ObjectFactory<PatientHistoryComment>
    {
        public PatientHistoryCommentFactory(ObjectContext context) : base(context) { }
    }
}
