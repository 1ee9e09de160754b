/*
 * Maps an assessment form list row keyed by AssessmentFormUid and holds its content in the Data
 * string column. Nothing here parses that content.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AssessmentFormUid")]
    public partial class ListAssessmentForm : EntityObject
    {
        public ListAssessmentForm(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AssessmentFormUid { get => Get<Guid>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }
    }

    public class ListAssessmentFormFactory : ObjectFactory<ListAssessmentForm>
    {
        public ListAssessmentFormFactory(ObjectContext context) : base(context) { }
    }
}
