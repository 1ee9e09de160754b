/*
 * Maps one answer row of a patient history entry, tied to its entry by PatientHistoryUid. The row
 * holds the question and answer keys with their names, the question's display order and the
 * recording time. PatientHistoryDetailFactory creates these objects.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// One answer to a question of a patient history entry.
    /// </summary>
    public partial class PatientHistoryDetail : EntityObject
    {
        public PatientHistoryDetail(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientHistoryDetailUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid QuestionUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Names are stored next to their keys, so a row can be read without looking up the
        /// question or the answer.
        /// </summary>
        public string QuestionName { get => Get<string>(); set => Set(value); }
        public int QuestionDisplayOrder { get => Get<int>(); set => Set(value); }
        public Guid AnswerUid { get => Get<Guid>(); set => Set(value); }
        public string AnswerName { get => Get<string>(); set => Set(value); }
        public DateTime RecordDateTime { get => Get<DateTime>(); set => Set(value); }
    }

    public class PatientHistoryDetailFactory : ObjectFactory<PatientHistoryDetail>
    {
        public PatientHistoryDetailFactory(ObjectContext context) : base(context) { }
    }
}
