/*
 * Holds one immunization record of a patient. The record keeps keys for the vaccine, its type,
 * dose and units, route, site, lot, manufacturer, funding source and eligibility, and the
 * vaccinator. It also links to the visit, the visit procedure, and the reaction, reminder,
 * completion and refusal entries. Most links are bare Guid keys. Only the completion, refusal and
 * visit procedure links are resolved into related objects.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class ImmunizationHistory : EntityObject
    {
        public ImmunizationHistory(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ImmunizationHistoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitUid { get => Get<Guid>(); set => Set(value); }
        public Guid VisitProcedureUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The administration time uses the NeoDate type, unlike the DateTime columns below.
        /// </summary>
        public NeoDate AdministeredDateTime { get => Get<NeoDate>(); set => Set(value); }
        /// <summary>
        /// These dates are already nullable properties, so they need no Null twin.
        /// </summary>
        public DateTime? DateOnVIS { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? ExpirationDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateVISGiven { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? InactiveDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime OriginCreateTime { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// Reads and writes the same OriginCreateTime column as DateTime?, for rows where it is
        /// empty.
        /// </summary>
        public DateTime? OriginCreateTimeNull { get => Get<DateTime?>("OriginCreateTime"); set => Set(value, "OriginCreateTime"); }
        public bool IsDelete { get => Get<bool>(); set => Set(value); }
        public bool PatientRefused { get => Get<bool>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// VaccineName and TypeofVaccineName hold display text stored beside their keys. Setting a
        /// key here does not change the stored name.
        /// </summary>
        public Guid VaccineUid { get => Get<Guid>(); set => Set(value); }
        public string VaccineName { get => Get<string>(); set => Set(value); }
        public Guid TypeofVaccineUid { get => Get<Guid>(); set => Set(value); }
        public string TypeofVaccineName { get => Get<string>(); set => Set(value); }
        public string VaccineDose { get => Get<string>(); set => Set(value); }
        public string VaccineUnits { get => Get<string>(); set => Set(value); }
        public Guid VaccineSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid VaccineRouteUid { get => Get<Guid>(); set => Set(value); }
        public string VaccineRouteName { get => Get<string>(); set => Set(value); }
        public Guid VaccineFundingSourceUid { get => Get<Guid>(); set => Set(value); }
        public Guid VFCEligibilityUid { get => Get<Guid>(); set => Set(value); }
        public Guid VaccineMfrUid { get => Get<Guid>(); set => Set(value); }
        public string VaccineLotNo { get => Get<string>(); set => Set(value); }
        public string Initials { get => Get<string>(); set => Set(value); }
        public Guid VaccinatorUid { get => Get<Guid>(); set => Set(value); }
        public string CyvirixAccessionNumber { get => Get<string>(); set => Set(value); }
        public Guid ImmzHistorySourceUid { get => Get<Guid>(); set => Set(value); }
        public Guid ImmzReminderRecallUid { get => Get<Guid>(); set => Set(value); }
        public Guid ImmzReactionUid { get => Get<Guid>(); set => Set(value); }
        public Guid ImmzCompletionUid { get => Get<Guid>(); set => Set(value); }
        public Guid ImmzRefusalUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Loads the ListImmzCompletion row whose key is held in ImmzCompletionUid. The Guid
        /// property and this related object read the same key.
        /// </summary>
        public ListImmzCompletion ImmzCompletion => GetRelated<ListImmzCompletion>("ImmzCompletionUid");
        public ListImmzRefusal ImmzRefusal => GetRelated<ListImmzRefusal>("ImmzRefusalUid");
        /// <summary>
        /// Returns the VisitProcedure row named by VisitProcedureUid.
        /// </summary>
        public VisitProcedure VisitProcedure => GetRelated<VisitProcedure>("VisitProcedureUid");
    }

    public class ImmunizationHistoryFactory : ObjectFactory<ImmunizationHistory>
    {
        public ImmunizationHistoryFactory(ObjectContext context) : base(context) { }
    }
}
