/*
 * Maps a custom note print row by its CustomNotePrintUid key. It nests a value struct of print
 * options that is not tied to any column.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "CustomNotePrintUid")]
    public partial class ListCustomNotePrint : EntityObject
    {
        public ListCustomNotePrint(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid CustomNotePrintUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>Options of a custom chart print.</summary>
        public struct CustomNoteParameters
        {
            /// <summary>
            /// A new CustomNoteParameters struct starts with this field false.
            /// </summary>
            public bool includeStrickenAttachments;
        }
    }

    public class ListCustomNotePrintFactory : ObjectFactory<ListCustomNotePrint>
    {
        public ListCustomNotePrintFactory(ObjectContext context) : base(context) { }
    }
}
