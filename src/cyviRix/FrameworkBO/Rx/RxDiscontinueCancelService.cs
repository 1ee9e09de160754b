/*
 * Builds the data for a patient-medication discontinue/cancel screen, decides whether a medication
 * may be discontinued, and applies a discontinue to it. MapRelPatientMedication fills a DTO from a
 * RelPatientMedication, taking ids from DataXML first and falling back to the SIG or the visit. It
 * then replaces the provisional discontinue and cancel flags with the results of
 * CanDiscontinueRxMedication and the prescribe service's cancel check. DiscontinueRxMedication
 * runs the same discontinue check again, throws if it fails, and writes the end date, reason and
 * visit link onto the SIG. For a reaction reason it may also record a drug allergy through patient
 * history records. Dates are reduced to whole days by formatting them with ToShortDateString and
 * parsing the text back.
 */
using AppService.Core.Models.Common;
using AppService.Core.Models.FNC.Rx;
using AppService.Frameworks.Core.Extensions;
using cyviRix.Framework.Exceptions;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Services.NCPDP;
using cyviRix.FrameworkBO.Util.RxFDB;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DateTime = System.DateTime;

namespace cyviRix.FrameworkBO.Rx
{
	public class RxDiscontinueCancelService : IRxDiscontinueCancelService
	{
		private readonly IDrugCommonUtility _drugCommonUtility;
		private readonly ISigwriterService _sigwriterService;
		private readonly IPrescribeService _prescribeService;

		public RxDiscontinueCancelService(
			IDrugCommonUtility drugCommonUtility,
			ISigwriterService sigwriterService,
			IPrescribeService prescribeService)
		{
			_drugCommonUtility = drugCommonUtility;
			_sigwriterService = sigwriterService;
			_prescribeService = prescribeService;
		}


		/// <summary>
		/// Starts from the SIG's instruction text, adds a sample note, then adds the discontinue
		/// comment when there is one. A Refilled reason's comment is appended with no separator;
		/// any other reason gets " - D/C reason:" first. For example, instruction "Take 1 daily"
		/// with comment "rash" under a non-refilled reason gives "Take 1 daily - D/C reason:rash".
		/// </summary>
		public string FormatPatientMedicationDescription(RelPatientMedication relPatientMedication)
		{
			string medInstruction = _drugCommonUtility.GetMedicationInstruction(relPatientMedication.MedicationSIG, 0, true);
			bool isSampleGiven = relPatientMedication.MedicationSIG == null ? false : relPatientMedication.MedicationSIG.IsSampleGiven;
			if (isSampleGiven)
			{
				medInstruction += "; Sample was given";
			}
			// final string
			string medDescription = medInstruction;
			if (relPatientMedication.DCReasonComment().Length > 0)
			{
				if (relPatientMedication.MedicationSIG.DiscontinueReasonUid == SystemGuid.DiscontinueReason_Refilled)
					medDescription += relPatientMedication.DCReasonComment();
				else
					medDescription += " - D/C reason:" + relPatientMedication.DCReasonComment();
			}

			return medDescription;
		}

		/// <summary>
		/// Uses OverallStartDate when it is set and otherwise yesterday's UTC date, with the time
		/// of day dropped in both cases.
		/// </summary>
		public DateTime GetMedicationStartDate(RelPatientMedication source)
		{
			return (source.OverallStartDate != NeoDate.Null ? DateTime.Parse(source.OverallStartDate.DateTime.ToShortDateString()) : DateTime.Parse(DateTime.UtcNow.AddDays(-1).ToShortDateString()));
		}

		public RxHistoryDiscontinueCancelItemDto MapRelPatientMedication(RelPatientMedication source, Visit visit)
		{
			if (source == null)
			{
				return null;
			}

			RxHistoryDiscontinueCancelItemDto returnValue = new RxHistoryDiscontinueCancelItemDto()
			{
				Description = FormatPatientMedicationDescription(source),
				DrugName = source.MedicationSIG?.DrugName,
				IsDrugOnPatientAllergyList = false,
				StartDate = GetMedicationStartDate(source),
				StopDate = (source.OverallStopDate != NeoDate.Null ? DateTime.Parse(source.OverallStopDate.DateTime.ToShortDateString()) : DateTime.Parse(DateTime.UtcNow.AddDays(-1).ToShortDateString())),
				RelPatientMedicationId = source.RelPatientMedicationUid,
				DiscontinueReasonId = source.MedicationSIG?.DiscontinueReasonUid ?? Guid.Empty,
				DiscontinueReasonComment = GetDiscontinueReasonComment(source),
				CanDiscontinueMedication = source.OverallStopDate == NeoDate.Null || source.OverallStopDate > NeoDate.Today,
				DiscontinueMedicationErrors = new List<string>(),
				CanCancelMedication = source.RelVisitMedication != null,
				CancelMedicationErrors = new List<string>(),
				ProviderId = source.DataXML.ProviderUid != Guid.Empty ? source.DataXML.ProviderUid : source.MedicationSIG?.ProviderUid ?? source.RelVisitMedication?.Visit?.ProviderUid,
				SupervisingProviderId = source.DataXML.SupervisingProviderUid != System.Guid.Empty ? source.DataXML.SupervisingProviderUid : source.DataXML.ProviderUid != Guid.Empty ? Guid.Empty : source.RelVisitMedication?.Visit?.SupervisingProviderUid,
				ServiceSiteId = source.DataXML.ServiceSiteUid != System.Guid.Empty ? source.DataXML.ServiceSiteUid : source.RelVisitMedication?.Visit?.ServiceSiteUid,
				PharmacyId = source.DataXML.PharmacyUid != System.Guid.Empty ? source.DataXML.PharmacyUid : source.MedicationSIG?.PharmacyUid,
			};

			// Pharmacy is never left null; it becomes an empty DTO when the visit medication or
			// its pharmacy is missing.
			if (source.RelVisitMedication != null && source.RelVisitMedication.Pharmacy != null)
				returnValue.Pharmacy = source.RelVisitMedication.Pharmacy.Map<PharmacyDto>();
			else
				returnValue.Pharmacy = new PharmacyDto();

			returnValue.CanDiscontinueMedication = CanDiscontinueRxMedication(source, visit, out var discontinueErrors);
			returnValue.DiscontinueMedicationErrors = discontinueErrors;

			returnValue.CanCancelMedication = _prescribeService.CanCancelRxMedication(source, out var cancelErrors);
			returnValue.CancelMedicationErrors = cancelErrors;

			returnValue.CancelMedicationIsSelectedByDefault = false;
			if (returnValue.CanDiscontinueMedication)
			{
				// When a discontinue is allowed and no reason has been chosen yet, a stop date is
				// proposed. It is the start date if that is today or later, and otherwise
				// yesterday. For example, a start date of tomorrow gives stop = tomorrow, while a
				// start date last month gives stop = yesterday (UTC).
				if (returnValue.DiscontinueReasonId == Guid.Empty)
				{
					returnValue.StopDate = (DateTime.Parse(returnValue.StartDate.ToShortDateString()).CompareTo(DateTime.Parse(DateTime.UtcNow.ToShortDateString())) >= 0 ? DateTime.Parse(returnValue.StartDate.ToShortDateString()) : DateTime.Parse(DateTime.UtcNow.AddDays(-1).ToShortDateString()));
				}
			}
			// True only when the start date falls strictly after today's UTC date.
			returnValue.IsFutureStartDate = DateTime.Parse(returnValue.StartDate.ToShortDateString()).CompareTo(DateTime.Parse(DateTime.UtcNow.ToShortDateString())) > 0;

			return returnValue;
		}

		/// <summary>
		/// Returns an empty string when there is no SIG or no reason. A Refilled reason gives " "
		/// plus the comment, and any other reason gives " - D/C reason:" plus the comment. Unlike
		/// FormatPatientMedicationDescription, the Refilled text here starts with a space.
		/// </summary>
		private string GetDiscontinueReasonComment(RelPatientMedication rpm)
		{
			var discontinueReasonComment = new StringBuilder();

			if (rpm.MedicationSIG != null && rpm.MedicationSIG.DiscontinueReasonUid != Guid.Empty)
			{
				if (rpm.MedicationSIG.DiscontinueReasonUid == SystemGuid.DiscontinueReason_Refilled)
					discontinueReasonComment.AppendFormat(" {0}", rpm.DCReasonComment());
				else
					discontinueReasonComment.AppendFormat(" - D/C reason:{0}", rpm.DCReasonComment());
			}

			return discontinueReasonComment.ToString();
		}


		/// <summary>
		/// If errors is null, a local list is used, so the caller cannot see the messages and only
		/// the return value reports them. Start and stop are compared as whole days, so both
		/// falling on the same day passes. A reason of Guid.Empty still counts as present; only a
		/// null value is rejected.
		/// </summary>
		public bool CanDiscontinueRxMedicationValidateInputParams(DateTime startDate, DateTime? endDate, Guid? discontinueReasonId, List<string> errors)
		{
			if (errors == null)
				errors = new List<string>();

			if (endDate.HasValue)
			{
				if (DateTime.Parse(startDate.ToShortDateString()).CompareTo(DateTime.Parse(endDate.Value.ToShortDateString())) > 0)
				{
					errors.Add("StopDate cannot come before the StartDate.");
				}
			}

			if (!discontinueReasonId.HasValue)
			{
				errors.Add("Please select a discontinue reason.");
			}

			return !errors.Any();
		}

		public bool CanDiscontinueRxMedication(RelPatientMedication relPatientMedication, Visit visit, out List<string> errors)
		{
			errors = new List<string>();
			// The status is judged as of the visit date when a visit with an id is given, and
			// otherwise as of today's local date.
			NeoDate standardsDate = (NeoDate)DateTime.Today;
			if (visit != null && visit.VisitUid != Guid.Empty)
			{
				standardsDate = visit.VisitDate;
			}
			// A medication with no SIG is treated as having an unknown status.
			MedicationStatus medicationStatus = relPatientMedication.MedicationSIG?.GetMedicationStatus((DateTime)standardsDate) ?? MedicationStatus.Unknown;
			// Each blocking status adds one message. NewOrReorderedThisVisit, and any status not
			// named here, adds nothing, so the result is true.
			if (medicationStatus == MedicationStatus.Unknown)
			{
				errors.Add("Discontinue Rx is not available.  The medication’s status is unknown or cannot be determined.");
			}
			else if (medicationStatus == MedicationStatus.HistoryPrescribed)
			{
				errors.Add("Discontinue Rx is not available.  The medication was entered in the history. It is not associated with a visit note and prescription.");
			}
			else if (medicationStatus == MedicationStatus.NewOrReorderedThisVisit)
			{
			}
			else if (medicationStatus == MedicationStatus.Inactive)
			{
				errors.Add("Discontinue Rx is not available.  The medication is inactive.");
			}
			else if (medicationStatus == MedicationStatus.VisitRefilled)
			{
				errors.Add("Discontinue Rx is not available.  A refill for this medication has already been ordered.");
			}
			else if (medicationStatus == MedicationStatus.Discontinued)
			{
				errors.Add("Discontinue Rx is not available.  This medication has already been discontinued.");
			}
			else if (medicationStatus == MedicationStatus.Deleted)
			{
				errors.Add("Discontinue Rx is not available.  This medication has already been deleted.");
			}

			return !errors.Any();
		}

		/// <summary>
		/// Returns an empty list when there are no authorized medication prescribers. The list is
		/// sorted by last and first name again at the end, because the filter builds its result in
		/// the order the directory rows come back.
		/// </summary>
		public List<ProviderDto> GetAuthorizedPrescribersThatHaveCancelCapabilities(ObjectContext oc)
		{
			var returnValue = new List<ProviderDto>();

			List<Provider> provList = _sigwriterService.GetAuthorizedPrescriberList(oc, type: AppService.Core.Models.Medication.SigWriterType.Medication);

			if (provList.Any())
			{
				returnValue = provList.MapType<ProviderDto>().OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
				returnValue = GetPrescribersThatHaveCancelCapabilities(oc, returnValue);
			}

			return returnValue.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
		}

		private List<ProviderDto> GetPrescribersThatHaveCancelCapabilities(ObjectContext oc, List<ProviderDto> providers)
		{
			var returnValue = new List<ProviderDto>();

			// The query combines the IsCancelRxEnabled condition with an Or group holding one
			// ProviderUid condition per provider. It is read without locking.
			DynamicQualifier qualifier = new DynamicQualifier();
			qualifier.AppendCondition("BusinessObject.IsCancelRxEnabled", true);
			qualifier.BeginGroupCondition(DynamicQualifier.ConjunctorType.Or);
			foreach (var provider in providers)
			{
				qualifier.AppendCondition("ProviderUid", provider.Id);
			}
			qualifier.EndGroupCondition();
			FetchSpecification spec = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(typeof(ProviderDirectory), true));
			spec.Qualifier = qualifier.Qualifer;
			spec.NoLock = true;

			IEntityObjectList<ProviderDirectory> cancelCapabilityProviders;
			cancelCapabilityProviders = oc.GetObjects<ProviderDirectory>(spec);

			// Each directory row is matched back to a ProviderDto by id. Rows with no matching
			// provider are ignored. A provider with several matching rows is added only once,
			// because the same list instance fails the Contains check the second time.
			foreach (ProviderDirectory providerDirectoryItem in cancelCapabilityProviders)
			{
				var provider = providers.FirstOrDefault(x => x.Id == providerDirectoryItem.ProviderUid);
				if (provider != null)
				{
					if (!returnValue.Contains(provider))
					{
						returnValue.Add(provider);
					}
				}
			}
			return returnValue;
		}


		public void DiscontinueRxMedication(
			 ObjectContext oc, RelPatientMedication relPatientMedication, Visit visit, Guid discontinueReasonId, string discontinueText, DateTime discontinueEndDate, List<DrugReactionDto> drugReactions, string drugReactionText)
		{
			// The caller must not rely on its own earlier check. An invalid medication throws
			// DeveloperException with every message joined by "; ".
			bool canDiscontinueMedication = this.CanDiscontinueRxMedication(relPatientMedication, visit, out var discontinueErrors);
			if (!canDiscontinueMedication)
			{
				throw new DeveloperException("DiscontinueRx does not validate: " + string.Join("; ", discontinueErrors) + "; ");
			}

			int drugFDB_HIC_SEQN = 0;
			string drugName = string.Empty;
			_sigwriterService.SetEndDate(relPatientMedication.MedicationSIG, discontinueEndDate);
			relPatientMedication.Notes = discontinueText;
			relPatientMedication.MedicationSIG.DiscontinueReasonUid = discontinueReasonId;
			// With a visit, the discontinue is tied to that visit and dated on the visit date.
			// Without one, the SIG is unlinked and stamped with the current local time.
			if (visit != null && visit.VisitUid != Guid.Empty)
			{
				relPatientMedication.MedicationSIG.VisitUid = visit.VisitUid;
				relPatientMedication.MedicationSIG.DiscontinueRecordDate = visit.VisitDate;
			}
			else
			{
				relPatientMedication.MedicationSIG.VisitUid = Guid.Empty;
				relPatientMedication.MedicationSIG.DiscontinueRecordDate = (NeoDate)DateTime.Now;
			}

			// A null full-text SIG is seeded from the SIG name, or from the drug name if the name
			// is also null, before the reason is appended.
			if (relPatientMedication.MedicationSIG.IsDBNullValue("FullTextSIG"))
			{
				if (!relPatientMedication.MedicationSIG.IsDBNullValue("Name"))
				{
					relPatientMedication.MedicationSIG.FullTextSIG = relPatientMedication.MedicationSIG.Name;
				}
				else if (!relPatientMedication.MedicationSIG.IsDBNullValue("DrugName"))
				{
					relPatientMedication.MedicationSIG.FullTextSIG = relPatientMedication.MedicationSIG.DrugName;
				}
			}
			// The reason is appended to the existing text. For example, "Take 1 daily" becomes
			// "Take 1 daily; D/C Reason: " followed by the reason's name, or "(none)" when no
			// reason id is set.
			relPatientMedication.MedicationSIG.FullTextSIG += "; D/C Reason: ";
			if (relPatientMedication.MedicationSIG.DiscontinueReasonUid != Guid.Empty)
			{
				relPatientMedication.MedicationSIG.FullTextSIG += relPatientMedication.MedicationSIG.DiscontinueReason.Name;
			}
			else
			{
				relPatientMedication.MedicationSIG.FullTextSIG += "(none)";
			}
			// The drug id and name are read only when the SIG has detail rows. Otherwise both stay
			// at 0 and empty, and the allergy step below is skipped.
			if (relPatientMedication.MedicationSIG != null && relPatientMedication.MedicationSIG.SIGDetailMedicationSIG != null && relPatientMedication.MedicationSIG.SIGDetailMedicationSIG.Count > 0)
			{
				if (relPatientMedication.MedicationSIG.IsDBNullValue("FDB_MNID"))
				{
					drugFDB_HIC_SEQN = 0;
				}
				else
				{
					drugFDB_HIC_SEQN = relPatientMedication.MedicationSIG.FDB_MNID;
				}
				drugName = relPatientMedication.MedicationSIG.DrugName;
			}
			// An allergy entry is attempted only for the Reaction reason, with a positive id and a
			// non-empty drug name. The discontinue end date is passed as the history's active
			// date.
			if (drugFDB_HIC_SEQN > 0 && drugName?.Length > 0 &&
				relPatientMedication.MedicationSIG.DiscontinueReasonUid == SystemGuid.DiscontinueReason_Reaction)
			{
				Guid questionAnswerVisitUid = visit != null && visit.VisitUid != Guid.Empty ? visit.VisitUid : Guid.Empty;
				AddToAllergyList(oc, drugFDB_HIC_SEQN, drugName, relPatientMedication, drugReactions, drugReactionText, questionAnswerVisitUid, (NeoDate)discontinueEndDate);
			}

			relPatientMedication.UpdateCompleted();
		}

		/// <summary>
		/// The patient's allergy list is read as of visitDate. If it already holds a "drugname"
		/// entry (compared case-insensitively) with the same id, nothing is created.
		/// </summary>
		private void AddToAllergyList(
			ObjectContext oc, int mnid, string drugName, RelPatientMedication relPatientMedication, List<DrugReactionDto> drugReactions, string drugReactionText, Guid visitId, NeoDate visitDate)
		{
			var drugAllergyctx = new List<DrugAllergyItem>();
			DrugScreeningParametersFactory.GetAllergyList(relPatientMedication.Patient, drugAllergyctx, (DateTime)visitDate);
			for (int i = 0; i < drugAllergyctx.Count; i++)
			{
				if (drugAllergyctx[i].FDBIDType != null && drugAllergyctx[i].FDBIDType.ToLower() == "drugname" &&
					drugAllergyctx[i].FDB_HIC_SEQN == mnid)
				{
					return;
				}
			}
			ListQuestion drugQuestion = GetListQuestion(oc, mnid, drugName);

			// finally, create the PatientHistory and Detail records for the drug reactions
			ListHistoryGroup hg = (ListHistoryGroup)oc.GetObjectFromTable("ListHistoryGroup", new object[] { SystemGuid.HistoryGroupDrugAllergy });  // Drug Allergy history group

			PatientHistory ph = new PatientHistoryFactory(oc).CreateObject();
			ph.ActiveDate = visitDate;
			ph.HistoryGroupName = "Drug Allergy";
			ph.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
			if (hg != null)
			{
				ph.HistoryGroupName = hg.Name;
				ph.HistoryGroupDisplayOrder = hg.DisplayOrder;
			}

			ph.PatientUid = relPatientMedication.PatientUid;
			ph.VisitUid = visitId;
			ph.OriginCreateTime = DateTime.Now;
			var detailFactory = new PatientHistoryDetailFactory(oc);
			// One detail row is created per selected reaction, all under the same question and
			// linked by PatientHistoryUid. Notes are set only inside this loop, so an empty
			// reaction list leaves them unset.
			foreach (var drugReaction in drugReactions)
			{
				PatientHistoryDetail phd = detailFactory.CreateObject();
				phd.QuestionName = drugQuestion.Name;
				phd.QuestionUid = drugQuestion.QuestionUid;
				phd.QuestionDisplayOrder = drugQuestion.DisplayOrder;
				phd.AnswerUid = drugReaction.AnswerId;
				phd.AnswerName = drugReaction.Name;
				phd.RecordDateTime = DateTime.Now;

				phd.PatientHistoryUid = ph.PatientHistoryUid;
				ph.Notes = string.IsNullOrEmpty(drugReactionText) ? null : drugReactionText;
			}
		}

		/// <summary>
		/// Looks up the drug question by type "DrugName" and id. If none exists, a new one is
		/// created with a fresh Guid under the Drug Allergy group, using the reaction answer group
		/// and allowing multiple answers.
		/// </summary>
		private ListQuestion GetListQuestion(ObjectContext oc, int mnid, string drugName)
		{
			ListQuestionFactory listQuestionFactory = new ListQuestionFactory(oc);
			ListQuestion listQuestion = listQuestionFactory.FindFirst(
				"FDBIDType = {0} AND FDB_HIC_SEQN = {1}"
				, "DrugName", mnid);

			if (listQuestion == null)
			{
				listQuestionFactory = new ListQuestionFactory(oc);
				Guid systemGuid = Guid.NewGuid();
				listQuestion = listQuestionFactory.CreateObject(systemGuid);

				listQuestion.Name = drugName;
				listQuestion.FDBIDType = "DrugName";
				listQuestion.FDB_HIC_SEQN = mnid;

				listQuestion.HistoryGroupUid = SystemGuid.HistoryGroupDrugAllergy;
				listQuestion.AnswerGroupUid = SystemGuid.HistoryGroup_ANSWERGOUP_REACTION;
				listQuestion.AllowMultiple = true;
			}

			return listQuestion;
		}
	}
}
