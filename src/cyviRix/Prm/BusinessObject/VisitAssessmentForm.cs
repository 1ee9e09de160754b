/*
 * Maps one assessment form of a visit onto a typed entity and provides its factory. The row links
 * a visit (VisitUid) to a list form (AssessmentFormUid) and keeps the form's name, text, XML data,
 * position and audit columns.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An assessment form filled in during a visit; Data holds its XML.
    /// </summary>
    public partial class VisitAssessmentForm : EntityObject
    {
        public VisitAssessmentForm(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Holds the DisplayOrder column name as a constant, so callers need no literal string.
        /// </summary>
        public static class FieldNames
        {
            public const string DisplayOrder = "DisplayOrder";
        }

        public Guid VisitAssessmentFormUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid AssessmentFormUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Text { get => Get<string>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }
        public int DisplayOrder { get => Get<int>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }

        /// <summary>
        /// Follows AssessmentFormUid to the form definition in the assessment form list.
        /// </summary>
        public ListAssessmentForm AssessmentForm => GetRelated<ListAssessmentForm>("AssessmentFormUid");
    }

    public class VisitAssessmentFormFactory : ObjectFactory<VisitAssessmentForm>
    {
        public VisitAssessmentFormFactory(ObjectContext context) : base(context) { }
    }
}
