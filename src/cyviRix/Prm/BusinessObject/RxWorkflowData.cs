using System;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The Rx workflow state of a visit medication (RelVisitMedication.RxWorkflowXML).
    /// </summary>
    public class RxWorkflowData : XmlData
    {
        public RxWorkflowData(IEntityObject owner, string column) : base(owner, column, "RxWorkflow") { }

        /// <summary>
        /// The visit medication this one was changed into, or null.
        /// </summary>
        public Guid? ChangedToRelVisitMedicationUid
        {
            get => XmlValues.GetNullableGuid(Root, "ChangedToRelVisitMedicationUid");
            set { XmlValues.Set(Root, "ChangedToRelVisitMedicationUid", value); SetChanged(true); }
        }
    }
}
