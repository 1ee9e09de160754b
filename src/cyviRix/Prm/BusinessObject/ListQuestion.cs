/*
 * Wraps one data row as a question keyed by QuestionUid. It carries a header, display order and
 * column width for showing the question, flags for multiple answers and inactivity, and Guid links
 * to a history group and an answer group. The paired factory binds ObjectFactory to this type.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "QuestionUid")]
    public partial class ListQuestion : EntityObject
    {
        public ListQuestion(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid QuestionUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Header { get => Get<string>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public int Colwidth { get => Get<int>(); set => Set(value); }
        public string FDBIDType { get => Get<string>(); set => Set(value); }
        public int FDB_HIC_SEQN { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Stored as plain Guids; unlike the GetRelated properties on ListPharmacy, no
        /// related-object accessor is defined for these here.
        /// </summary>
        public Guid HistoryGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid AnswerGroupUid { get => Get<Guid>(); set => Set(value); }
        public bool AllowMultiple { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListQuestionFactory : ObjectFactory<ListQuestion>
    {
        public ListQuestionFactory(ObjectContext context) : base(context) { }
    }
}
