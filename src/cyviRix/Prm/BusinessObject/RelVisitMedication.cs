/*
 * Models a medication given in a visit as two classes: an abstract base with the visit and SIG
 * keys, and a concrete entity that adds pharmacy, e-prescribing status, fulfillment and SPO
 * fields. Three XML columns are exposed through wrapper objects that are created on first use and
 * then kept for the entity's lifetime. A static helper checks whether quantity text is numeric.
 * The factory binds the concrete type to an object context.
 */
using System;
using System.Data;
using System.Globalization;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class RelVisitMedicationBase : EntityObject
    {
        protected RelVisitMedicationBase(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelVisitMedicationUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid MedicationSIGUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Both related objects are resolved from the base's own key columns, VisitUid and
        /// MedicationSIGUid.
        /// </summary>
        public Visit Visit => GetRelated<Visit>("VisitUid");
        public MedicationSIG MedicationSIG => GetRelated<MedicationSIG>("MedicationSIGUid");
    }

    /// <summary>
    /// A medication prescribed (or changed, or added as addendum) in a visit, with its
    /// e-prescribing state.
    /// </summary>
    public partial class RelVisitMedication : RelVisitMedicationBase
    {
        /// <summary>
        /// Backing fields for the lazily built XML wrappers; each stays null until its property is
        /// first read.
        /// </summary>
        private FormularyData formularyXML;
        private ERxRequestData eRxRequestData;
        private RxWorkflowData rxWorkflowXML;

        public RelVisitMedication(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// Values stored in Status; SetStatus writes a value together with StatusMessage.
        /// </summary>
        public enum Statuss
        {
            Sent = 1,
            Dispensed = 2,
            Rejected = 3
        }

        /// <summary>
        /// Values stored in SpoStatus, alongside the SpoRequest and SpoResponse text.
        /// </summary>
        public enum SpoStatuss
        {
            Posted = 1,
            Accepted = 2,
            Failed = 3
        }

        public enum FulfillmentMethods
        {
            Erx = 1
        }

        public Guid PharmacyUid { get => Get<Guid>(); set => Set(value); }
        public Guid eRxStatusUid { get => Get<Guid>(); set => Set(value); }
        public bool Prescribed { get => Get<bool>(); set => Set(value); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        public bool IsAddendum { get => Get<bool>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public string AddendumNotes { get => Get<string>(); set => Set(value); }
        public Statuss Status { get => Get<Statuss>(); set => Set(value); }
        public string StatusMessage { get => Get<string>(); set => Set(value); }
        public FulfillmentMethods FulfillmentMethod { get => Get<FulfillmentMethods>(); set => Set(value); }
        public DateTime FulfillmentDateTime { get => Get<DateTime>(); set => Set(value); }
        public SpoStatuss SpoStatus { get => Get<SpoStatuss>(); set => Set(value); }
        public string SpoRequest { get => Get<string>(); set => Set(value); }
        public string SpoResponse { get => Get<string>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        /// <summary>The diagnosis of the visit the medication is for.</summary>
        public Guid VisitDiagnosisUid { get => Get<Guid>(); set => Set(value); }

        public ListPharmacy Pharmacy => GetRelated<ListPharmacy>("PharmacyUid");
        public VisitDiagnosis VisitDiagnosis => GetRelated<VisitDiagnosis>("VisitDiagnosisUid");

        /// <summary>
        /// Builds the wrapper once, bound to the FormularyXML column, and reuses it, so edits made
        /// through one read are seen by the next.
        /// </summary>
        public FormularyData FormularyXML => formularyXML ?? (formularyXML = new FormularyData(this, "FormularyXML"));
        /// <summary>
        /// The property, the backing field and the column name differ here; the wrapper is bound to
        /// the eRxRequest column.
        /// </summary>
        public ERxRequestData eRxRequest => eRxRequestData ?? (eRxRequestData = new ERxRequestData(this, "eRxRequest"));
        public RxWorkflowData RxWorkflowXML => rxWorkflowXML ?? (rxWorkflowXML = new RxWorkflowData(this, "RxWorkflowXML"));

        /// <summary>
        /// Sets the e-prescribing status and the message that goes with it.
        /// </summary>
        public void SetStatus(Statuss status, string statusMessage)
        {
            // Both fields are written in one call, so a new status never keeps the message of an
            // earlier one.
            Status = status;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// True when the text is a non-negative number: digits, with one decimal point when
        /// allowDecimal is true.
        /// </summary>
        public static bool isQuantityNumeric(string quantity, bool allowDecimal)
        {
            // Null, empty or whitespace-only text is rejected before parsing.
            if (string.IsNullOrWhiteSpace(quantity))
            {
                return false;
            }
            // None accepts digits only, with no sign, thousands separator or decimal point;
            // AllowDecimalPoint adds a single point. For example, "2.5" passes only when
            // allowDecimal is true, while "-1" and "1,000" never pass.
            NumberStyles style = allowDecimal ? NumberStyles.AllowDecimalPoint : NumberStyles.None;
            decimal value;
            // Trim lets surrounding spaces through, so " 30 " passes. Invariant culture makes the
            // point the only decimal separator, and text beyond decimal's range fails.
            return decimal.TryParse(quantity.Trim(), style, CultureInfo.InvariantCulture, out value);
        }
    }

    public class RelVisitMedicationFactory : ObjectFactory<RelVisitMedication>
    {
        public RelVisitMedicationFactory(ObjectContext context) : base(context) { }
    }
}
