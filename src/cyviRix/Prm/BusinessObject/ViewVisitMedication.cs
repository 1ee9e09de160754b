/*
 * Maps one row of a visit-medication view onto a typed entity and provides its factory. The Entity
 * attribute makes RelVisitMedicationUid the primary key. Each property reads or writes its own
 * column of that row through the base class.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A visit medication with its e-prescribing tracking: pharmacy, clearinghouse and responses.
    /// </summary>
    [Entity(PrimaryKey = "RelVisitMedicationUid")]
    public partial class ViewVisitMedication : EntityObject
    {
        public ViewVisitMedication(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelVisitMedicationUid { get => Get<Guid>(); set => Set(value); }
        public Guid PharmacyUid { get => Get<Guid>(); set => Set(value); }
        public string Pharmacy { get => Get<string>(); set => Set(value); }
        public string ClearingHouse { get => Get<string>(); set => Set(value); }
        public string ReadyToPrescribe { get => Get<string>(); set => Set(value); }
        public bool Successful { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Successful and SuccessfulNull share the Successful column. A bool cannot hold null, so
        /// use the nullable form to read or store a database null.
        /// </summary>
        public bool? SuccessfulNull { get => Get<bool?>("Successful"); set => Set(value, "Successful"); }
        public string ePrescribed { get => Get<string>(); set => Set(value); }
        public string SendResponse { get => Get<string>(); set => Set(value); }
    }

    public class ViewVisitMedicationFactory : ObjectFactory<ViewVisitMedication>
    {
        public ViewVisitMedicationFactory(ObjectContext context) : base(context) { }
    }
}
