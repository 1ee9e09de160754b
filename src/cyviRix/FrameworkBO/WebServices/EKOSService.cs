/*
 * Turns one changed business record (a patient, provider, guarantor, superbill or superbill claim
 * note) into an EKOS payload and posts it to a Corepoint endpoint. ProcessObjectInformation drives
 * the flow. The repository first builds an Intermediate. CreateCorepointRequestFromIntermediate
 * then picks a Map overload by the object's runtime type name. Send wraps the serialized payload
 * in a CorepointResource and posts it. Each step reloads the same TransmissionOutbound row by the
 * uid passed to the constructor. The Map overloads store patientuid and provideruid on the
 * instance, and CreateURL reads them later, so mapping must happen before the URL is built.
 */
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.DTOs;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.IntermediateObjects;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;
using cyviRix.Framework.RTF;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Database;
using Newtonsoft.Json;
using RestClients.ActX.JsonObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Neo.Framework;
using cyviRix.FrameworkBO.Modules.Superbill.Common.BusinessObjects;
using static cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.IntermediateObjects.CorepointRequest;
using Provider = cyviRix.Prm.BusinessObject.Provider;

namespace cyviRix.FrameworkBO.WebServices
{
	/// <summary>
	/// An instance serves one outbound transmission: the uid and partner are fixed at construction,
	/// while the uid fields below change as the Map overloads run.
	/// </summary>
	public class EKOSService
	{
		/// <summary>
		/// Builds the Intermediate that ProcessObjectInformation maps; created per service
		/// instance.
		/// </summary>
		private readonly EKOSRepository repository;
		/// <summary>
		/// Built once in the constructor and reused by every Send call on this instance.
		/// </summary>
		private readonly HttpClient httpClient;
		/// <summary>
		/// Supplies PartnerID and ClientID for the URL path, plus CorepointURL and TestMode for the
		/// posted envelope.
		/// </summary>
		private readonly EKOSIntegrationPartner integrationPartner;
		/// <summary>
		/// Key of the TransmissionOutbound row that every mapping, URL and send step reloads
		/// through a factory. Its Description, ForeignObjectUid and LastModified values feed the
		/// payload and path.
		/// </summary>
		private Guid transmissionOutboundUid;
		/// <summary>
		/// Set by Map(Patient) and Map(Superbill). CreateURL reads it to extend SUPERBILL paths.
		/// Nothing resets it, so on a reused instance it keeps the value from the last mapping.
		/// </summary>
		protected string patientuid;
		/// <summary>
		/// Set by Map(Provider) to the provider's person uid and by Map(Superbill) to the claiming
		/// provider uid. CreateURL needs it to be non-empty for SUPERBILL posts.
		/// </summary>
		protected string provideruid;
		/// <summary>
		/// No shown code reads or writes this field.
		/// </summary>
		protected string superbilluid;

		/// <summary>
		/// The Guid names the TransmissionOutbound row being sent. It is only stored here; nothing
		/// is loaded until a method runs.
		/// </summary>
		public EKOSService(EKOSIntegrationPartner integrationPartner, Guid transmissionOutboundUid)
		{
			this.repository = new EKOSRepository();
			this.integrationPartner = integrationPartner;
			this.transmissionOutboundUid = transmissionOutboundUid;
			// This handler is passed to the HttpClient below, so every request from this instance
			// uses its certificate callback.
			WebRequestHandler webRequestHandler = new WebRequestHandler();
			// A server certificate is accepted only when the TLS check reports
			// SslPolicyErrors.None; any name mismatch or chain error fails the request.
			webRequestHandler.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
			this.httpClient = new HttpClient((HttpMessageHandler)webRequestHandler);
		}
		/// <summary>
		/// The tuple carries the business object's uid and type, which the repository resolves
		/// together with transmissionOutboundUid. Nothing is returned: success is silent, and any
		/// unpublished outcome surfaces as an exception carrying Send's error text.
		/// </summary>
		public void ProcessObjectInformation(ObjectContext objectContext, (Guid, Type) objectInformation)
		{

			Intermediate intermediate = this.repository.CreateIntermediateFromBusinessObject(objectContext, objectInformation, transmissionOutboundUid);

			// This can return null, for example when a non-DELETE intermediate has no object. Send
			// handles a null request by itself rather than this method checking for it.
			CorepointRequest request = CreateCorepointRequestFromIntermediate(objectContext, intermediate);

			string errormessage;
			bool wasPublished = this.Send(objectContext, request, out errormessage);

			// Send reports false for a null request, a URL that cannot be built, or any
			// non-200/201 reply. All of these become one generic Exception here, so callers see
			// only the message text.
			if (!wasPublished)
			{
				throw new Exception(errormessage);
			}

		}
		/// <summary>
		/// Builds the request envelope from the intermediate. DELETE requests carry no body and
		/// only need a Type and Method. Every other method requires a mapped object. The
		/// TransmissionOutbound row is loaded up front because the DELETE branch may need its
		/// Description.
		/// </summary>
		private CorepointRequest CreateCorepointRequestFromIntermediate(ObjectContext objectContext, Intermediate intermediate)
		{
			CorepointRequest request = new CorepointRequest();
			TransmissionOutboundFactory factory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound to = factory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);


			// DELETE requests always leave Obj null, so the body Send serializes is the JSON of a
			// null payload. CreateURL identifies the target through ForeignObjectUid instead.
			if (intermediate.Method == CommonBase.HTTPMethod.DELETE)
			{
				// When the object is already gone, the entity kind is inferred from the
				// transmission Description, compared upper-cased. For example, "patientDelete"
				// becomes PATIENT. A Description matching none of the four values leaves Type at
				// its default, which CreateURL may not find in its resource table.
				if (intermediate.Obj == null)
				{
					request.Obj = null;
					if (to.Description.ToUpper() == "SUPERBILLDELETE")
					{
						request.Type = CorepointRequest.EKOSObjectType.SUPERBILL;
					}
					else if (to.Description.ToUpper() == "PATIENTDELETE")
					{
						request.Type = CorepointRequest.EKOSObjectType.PATIENT;
					}
					else if (to.Description.ToUpper() == "PROVIDERDELETE")
					{
						request.Type = CorepointRequest.EKOSObjectType.PROVIDER;
					}
					else if (to.Description.ToUpper() == "GUARANTORDELETE")
					{
						request.Type = CorepointRequest.EKOSObjectType.GUARANTOR;
					}
				}
				else
				{
					Type type = intermediate.Obj.GetType();
					// This switch handles only Patient, Provider and AccountResponsibleParty. Any
					// other type name, Superbill included, leaves Type at its default while Method
					// is still copied below.
					switch (type.Name)
					{
						case "Patient":
							request.Obj = null;
							request.Type = CorepointRequest.EKOSObjectType.PATIENT;

							break;
						case "Provider":
							request.Obj = null;
							request.Type = CorepointRequest.EKOSObjectType.PROVIDER;
							break;
						case "AccountResponsibleParty":
							request.Obj = null;
							request.Type = CorepointRequest.EKOSObjectType.GUARANTOR;
							break;
					}
				}
				request.Method = intermediate.Method;
				return request;
			}
			else
			{
				// A non-DELETE intermediate without an object gives a null request. Send then
				// marks the transmission and returns false.
				if (intermediate.Obj == null)
					return null;

				Type type = intermediate.Obj.GetType();
				// Dispatch is on the simple type name, not on the CLR type, so any class named
				// "Patient" in any namespace takes the Patient cast. Each case sets both the
				// payload and the EKOSObjectType that CreateURL uses to pick the resource path.
				switch (type.Name)
				{
					case "Patient":
						Patient patient = (Patient)intermediate.Obj;
						request.Obj = Map(objectContext, patient);
						request.Type = CorepointRequest.EKOSObjectType.PATIENT;
						break;
					case "Provider":
						Provider provider = (Provider)intermediate.Obj;
						request.Obj = Map(provider, objectContext);
						request.Type = CorepointRequest.EKOSObjectType.PROVIDER;
						break;
					case "Superbill":
						// A Superbill goes out as either a claim note or a full claim, depending
						// on how the repository marked the intermediate. Only CLAIMNOTE gives the
						// SUPERBILLCLAIMNOTE type, which CreateURL routes to ekosapi/ClaimNotes.
						if (intermediate.HowToHandle == Intermediate.HandlingMethods.CLAIMNOTE)
						{
							Superbill superbill = (Superbill)intermediate.Obj;
							request.Obj = MapClaimNote(superbill, objectContext);
							request.Type = CorepointRequest.EKOSObjectType.SUPERBILLCLAIMNOTE;
							break;
						}
						else
						{
							Superbill superbill = (Superbill)intermediate.Obj;
							request.Obj = Map(superbill, objectContext);
							request.Type = CorepointRequest.EKOSObjectType.SUPERBILL;
							break;
						}
					case "AccountResponsibleParty":
						AccountResponsibleParty accountResponsibleParty = (AccountResponsibleParty)intermediate.Obj;
						request.Obj = Map(accountResponsibleParty, objectContext);
						request.Type = CorepointRequest.EKOSObjectType.GUARANTOR;
						break;
					default:
						// Frame 0 of a StackTrace built here is the current method, so the message
						// names this method together with the unhandled type name.
						StackTrace stackTrace = new StackTrace();
						StackFrame frame = stackTrace.GetFrame(0);
						throw new Exception(string.Format("Missing logic for handling {0} in Method: {1}", type.Name, frame.GetMethod()));
				}
				request.Method = intermediate.Method;
				return request;
			}
		}

		/// <summary>
		/// Builds the EKOS patient from the Person behind the Patient. It embeds the notes and
		/// every insurance policy returned by the patient insurance query. A patient without a
		/// Person gives null, which becomes a null Obj in the request, and in that case patientuid
		/// is left unchanged.
		/// </summary>
		private EKOSPatient Map(ObjectContext objectContext, Patient patient)
		{
			if (patient.Person == null)
				return null;
			Person person = patient.Person;

			// Recorded for CreateURL, even though the patient path itself does not use it.
			this.patientuid = person.PersonUid.ToString();
			TransmissionOutboundFactory factory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound transmissionoutbound = factory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);

			// Local function that captures patient and transmissionoutbound. The RTF note text is
			// flattened to plain text, and newlines become spaces.
			List<Note> GetPatientNotes()
			{
				List<Note> notes = new List<Note>();
				foreach (PatientNote patientnote in patient.PatientNotePatient)
				{
					Note note = new Note
					{
						MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
						Text = patientnote.Note.Rtf2Text().Replace('\n', ' '),
						RemotePatientNoteID = patientnote.Uid.ToString(),
						RemoteUserID = patientnote.LastModifiedByUid.ToString(),
						RemoteCreatedOn = patientnote.CreatedDateTime
					};

					// Notes whose converted text is empty or whitespace are dropped, so a patient
					// whose notes are all blank sends an empty list, not null.
					if (!string.IsNullOrEmpty(note.Text) && !string.IsNullOrWhiteSpace(note.Text))
					{
						notes.Add(note);
					}
				}
				return notes;
			}
			// Turns each row of the named entity query GetEKOSPatientInsuranceInformation, keyed
			// by PersonUid, into a Policy with a nested ClientSystemPlan. The loop has no break,
			// so all returned rows are sent.
			List<Policy> GetPatientPolicies()
			{
				List<Policy> Policies = new List<Policy>();

				// The "as" cast gives null if the fetch returns a different list type, and the
				// foreach below would then throw NullReferenceException.
				IEntityObjectList<ViewEKOSInsuranceInformation> sqlpolicies = objectContext.FetchEntityList("GetEKOSPatientInsuranceInformation", "PersonUid", person.PersonUid) as IEntityObjectList<ViewEKOSInsuranceInformation>;
				foreach (var policy in sqlpolicies)
				{
					ClientSystemPlan clientsystemplan = new ClientSystemPlan
					{
						MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
						Name = policy.Name,
						Address = policy.Address,
						State = policy.State,
						City = policy.City,
						Zip = policy.Zip,
						PhoneNumber = policy.Phone,
						PhoneTypeName = policy.PhoneTypeName,
						Carrier = policy.Carrier,
						RemoteCarrierID = policy.CarrierID.ToString(),
						CarrierClass = policy.AccountType,
						RemoteClientInsurancePlanID = policy.InsurancePlanUid.ToString() ?? null,
						RemoteUserID = policy.LastModifiedByUid != Guid.Empty ? policy.LastModifiedByUid.ToString() : null,
						RemoteUpdatedOn = policy.LastModifiedDate,
						EDIBillingID = policy.EDIBillingID,
					};
					// A second name for the same object, not a copy. Flags set on it show up on
					// clientsystemplan too.
					ClientSystemPlan clienSystemPlan4Map = clientsystemplan;			
					// The AccountType code sets the carrier flags: MA gives Part A plus Medicare,
					// MB gives Part B plus Medicare, WC, MC and BL set one flag each. Null or any
					// other code takes the default branch. Matching is case-insensitive, so "ma"
					// behaves like "MA". getClientSystemPlan has the same switch, and the two give
					// the same flags for the same code.
					switch (policy.AccountType?.ToUpper())
					{
						case "MA":
							clienSystemPlan4Map.IsPartA = true;
							clienSystemPlan4Map.IsMedicare = true;
							break;
						case "MB":
							clienSystemPlan4Map.IsPartB = true;
							clienSystemPlan4Map.IsMedicare = true;
							break;
						case "WC":
							clienSystemPlan4Map.IsWC = true;
							break;
						case "MC":
							clienSystemPlan4Map.IsMedicaid = true;
							break;
						case "BL":
							clienSystemPlan4Map.IsBCBS = true;
							break;
						// An unknown code explicitly clears every flag, IsLocalPlan included.
						default:
							clienSystemPlan4Map.IsPartA = false;
							clienSystemPlan4Map.IsPartB = false;
							clienSystemPlan4Map.IsWC = false;
							clienSystemPlan4Map.IsMedicare = false;
							clienSystemPlan4Map.IsMedicaid = false;
							clienSystemPlan4Map.IsBCBS = false;
							clienSystemPlan4Map.IsLocalPlan = false;
							break;
					}

					// The subscriber address fields come from the single SubscriberAddress object,
					// with null-conditional access, so a missing address leaves all six fields
					// null. IsSubscriberSelf is true only when the view column equals exactly 1.
					Policy policyobj = new Policy
					{
						MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
						RemotePatientPolicyID = policy.Uid.ToString(),
						RemoteSubscriberID = policy.RemoteSubscriberID.ToString(),
						SubscriberAddress = policy.SubscriberAddress?.Address1,
						SubscriberAddress1 = policy.SubscriberAddress?.Address1,
						SubscriberAddress2 = policy.SubscriberAddress?.Address2,
						SubscriberCity = policy.SubscriberAddress?.City,
						SubscriberState = policy.SubscriberAddress?.State,
						SubscriberZip = policy.SubscriberAddress?.Zip,
						SubscriberDOB = policy.SubscriberDOB,
						SubscriberGender = policy.SubscriberGender,
						SubscriberName = policy.SubscriberName,
						SubscriberLastName = policy.SubscriberLastName,
						SubscriberFirstName = policy.SubscriberFirstName,
						SubscriberMiddleName = policy.SubscriberMiddleName,
						SubscriberRelation = policy.SubscriberRelation,
						IsSubscriberSelf = policy.IsSubscriberSelf == 1,
						PolicyNumber = policy.PolicyNumber,
						GroupNumber = policy.GroupNumber,
						EffectiveFrom = policy.EffectiveFrom,
						ExpiryDate = policy.ExpiryDate,
						ClientSystemPlan = clienSystemPlan4Map
					};
					Policies.Add(policyobj);
				}
				return Policies;
			}
			// DOB is compared by string form with DateTime.MinValue, so a birthdate that renders
			// like the minimum date is sent as null. Active requires both the patient and the
			// person to be active. The update stamp and user come from the transmission row, not
			// from the person.
			EKOSPatient patient4Map = new EKOSPatient
			{
				MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
				Address1 = person.Address1?.Address1,
				Address2 = person.Address1?.Address2,
				City = person.Address1?.City,
				DOB = (person.Birthdate.ToString() != DateTime.MinValue.ToString() ? person.Birthdate : (NeoDate)null),
				FirstName = person.FirstName,
				Gender = person.Gender?.ANSICode,
				LastName = person.LastName,
				MiddleName = person.MiddleName,
				Active = !patient.Inactive && !person.Inactive,
				MRN = person.PatientPerson?.MedicalRecordNumber,
				OfficialEmail = person.Email1,
				PersonalEmail = person.Email2,
				Phone = person.Phone1?.PhoneNumber,
				PhoneTypeName = person.Phone1?.PhoneType,



				RemoteUpdatedOn = transmissionoutbound.LastModifiedDate,
				RemoteUserID = transmissionoutbound.LastModifiedByUid.ToString(),
				SSN = person.SocialSecurityNumber,
				State = person.Address1?.State,
				Zip = person.Address1?.Zip,

				Notes = GetPatientNotes(),
				Policies = GetPatientPolicies(),
				UnappliedBalance = null,
				RemoteRevisionNumber = null,
				RemoteCreatedOn = null,
				RemotePatientID = patient.PersonUid.ToString()
			};
			return patient4Map;
		}

		/// <summary>
		/// Maps a guarantor (account responsible party) on its own. Name, address, contact and
		/// identity fields come from the linked Person when PersonUid is set, and from the
		/// Corporation otherwise. Map(Superbill) builds its embedded Guarantor the same way.
		/// </summary>
		private EKOSGuarantor Map(AccountResponsibleParty accountResponsibleParty, ObjectContext objectContext)
		{

			if (accountResponsibleParty == null)
				return null;

			TransmissionOutboundFactory factory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound transmissionoutbound = factory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);
			PatientFactory patientFactory = new PatientFactory(objectContext);
			// This looks for a patient whose PersonUid matches the responsible party. When the
			// guarantor is not a patient, the lookup gives null and RemotePatientID below stays
			// null.
			Patient patient = patientFactory.FindUnique("PersonUid", accountResponsibleParty.PersonUid);

			EKOSGuarantor guarantor = new EKOSGuarantor
			{
				MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
				RemotePatientID = patient != null ? patient.PersonUid.ToString() : null,
				Active = !accountResponsibleParty.Inactive,
				Relation = null,
				RemoteGuarantorID = accountResponsibleParty.AccountResponsiblePartyUid.ToString(),
				RemoteUpdatedOn = transmissionoutbound.LastModifiedDate,
				RemoteUserID = transmissionoutbound.LastModifiedByUid.ToString(),
			};
			// The person-or-corporation choice rests only on PersonUid being non-empty. A party
			// with an empty PersonUid is always treated as a corporation.
			if (IsAccountResponsiblePartyPerson(accountResponsibleParty))
			{
				guarantor.Name = accountResponsibleParty.Person.Name;
				guarantor.FirstName = accountResponsibleParty.Person.FirstName;
				guarantor.LastName = accountResponsibleParty.Person.LastName;
				guarantor.MiddleName = accountResponsibleParty.Person.MiddleName;
				// Person.Address1 is dereferenced here without a null check, unlike the
				// null-conditional field reads that follow.
				string address = accountResponsibleParty.Person.Address1.FullAddressSingleLine;
				guarantor.Address1 = accountResponsibleParty.Person.Address1?.Address1;
				guarantor.Address2 = accountResponsibleParty.Person.Address1?.Address2;
				guarantor.City = accountResponsibleParty.Person.Address1?.City;
				guarantor.State = accountResponsibleParty.Person.Address1?.State;
				guarantor.Zip = accountResponsibleParty.Person.Address1?.Zip;
				// The single-line address keeps its text but loses carriage returns and line
				// feeds; see CleanUpAddressString.
				guarantor.Address = CleanUpAddressString(address);
				guarantor.Telephone = accountResponsibleParty.Person.Phone1?.PhoneNumber;
				guarantor.PhoneTypeName = accountResponsibleParty.Person.Phone1?.PhoneType;
				guarantor.DOB = (accountResponsibleParty.Person.Birthdate.ToString() != DateTime.MinValue.ToString() ? accountResponsibleParty.Person.Birthdate : (NeoDate)null);
				guarantor.Gender = accountResponsibleParty.Person.Gender?.ANSICode;
				guarantor.SSN = accountResponsibleParty.Person.SocialSecurityNumber;
				guarantor.Email = accountResponsibleParty.Person.Email1;
			}
			else
			{

				// The corporation is loaded by CorporationUid. The person-only fields DOB, Gender
				// and SSN are set to null, and no first, last or middle name is filled.
				CorporationFactory corporationFactory = new CorporationFactory(objectContext);
				Corporation corporation = corporationFactory.FindUnique("CorporationUid", accountResponsibleParty.CorporationUid);
				guarantor.Name = corporation.Name;
				guarantor.Address = CleanUpAddressString(corporation.Address.FullAddressSingleLine);
				guarantor.Address1 = corporation.Address?.Address1;
				guarantor.Address2 = corporation.Address?.Address2;
				guarantor.City = corporation.Address?.City;
				guarantor.State = corporation.Address?.State;
				guarantor.Zip = corporation.Address?.Zip;
				guarantor.Telephone = corporation.Phone1?.PhoneNumber;
				guarantor.PhoneTypeName = corporation.Phone1?.PhoneType;
				guarantor.DOB = null;
				guarantor.Gender = null;
				guarantor.SSN = null;
				guarantor.Email = corporation.Email1;
			}
			return guarantor;
		}

		/// <summary>
		/// Builds the EKOS provider record. A provider without a Person gives null, and in that
		/// case provideruid is left unchanged.
		/// </summary>
		private EKOSProvider Map(Provider provider, ObjectContext objectContext)
		{
			if (provider.Person == null)
				return null;

			Person person = provider.Person;
			// Stored for CreateURL; superbill paths use the same field.
			this.provideruid = person.PersonUid.ToString();
			EKOSProvider ekosProvider = new EKOSProvider();
			TransmissionOutboundFactory transmissionOutboundFactory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound transmissionoutbound = transmissionOutboundFactory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);
			UserPRMFactory userPRMFactory = new UserPRMFactory(objectContext);
			// A provider may have no linked user. The null check in the Active line then treats
			// the missing user as active.
			UserPRM user = userPRMFactory.FindUnique("PersonUid", provider.PersonUid);
			ekosProvider.MessageID = transmissionoutbound.TransmissionOutboundUid.ToString();
			ekosProvider.RemoteProviderID = provider.PersonUid.ToString();
			// Active only when none of provider, person and linked user is inactive. Example: an
			// active provider and person with an inactive user gives Active = false.
			ekosProvider.Active = !(provider.Inactive || person.Inactive || (user != null && user.Inactive));
			ekosProvider.LastName = person.LastName;
			ekosProvider.FirstName = person.FirstName;
			ekosProvider.MiddleName = person.MiddleName;
			// The payer IDs and the tax ID are claim format values looked up per provider. Each
			// one becomes null when no matching value row exists.
			ekosProvider.MedicaidID = GetClaimFormatValue(objectContext, provider.PersonUid, "MedicaidID");
			ekosProvider.MedicareID = GetClaimFormatValue(objectContext, provider.PersonUid, "MedicareID");
			ekosProvider.BCBSID = GetClaimFormatValue(objectContext, provider.PersonUid, "BCBSID");
			ekosProvider.NPI = provider.NPI;
			ekosProvider.Taxonomy = provider.Specialty?.Name;
			ekosProvider.TaxID = GetClaimFormatValue(objectContext, provider.PersonUid, "ETIN");
			// Only the first of the five ID slots is used, labelled "DEA Number" and filled from
			// provider.DEA. The other four name/value pairs are sent as explicit nulls.
			ekosProvider.ID1Name = "DEA Number";
			ekosProvider.ID1Value = provider.DEA;
			ekosProvider.ID2Name = null;
			ekosProvider.ID2Value = null;
			ekosProvider.ID3Name = null;
			ekosProvider.ID3Value = null;
			ekosProvider.ID4Name = null;
			ekosProvider.ID4Value = null;
			ekosProvider.ID5Name = null;
			ekosProvider.ID5Value = null;
			ekosProvider.RemoteCreatedOn = null;
			ekosProvider.RemoteUpdatedOn = transmissionoutbound.LastModifiedDate;
			ekosProvider.RemoteRevisionNumber = null;
			ekosProvider.RemoteUserID = transmissionoutbound.LastModifiedByUid.ToString();
			return ekosProvider;
		}

		/// <summary>
		/// Builds the full EKOS claim: the totals from the AR aggregate view, 24 claim-level
		/// diagnoses, the guarantor, a procedure list with postings, policies and notes, and an
		/// optional referring provider. It sets both patientuid and provideruid, which CreateURL
		/// requires before it will build a SUPERBILL path.
		/// </summary>
		private EKOSSuperbill Map(Superbill superbill, ObjectContext objectContext)
		{
			if (superbill == null)
				return null;
			Guid patientid = superbill.PatientUid;
			this.patientuid = patientid.ToString();
			TransmissionOutboundFactory transmissionOutboundFactory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound transmissionoutbound = transmissionOutboundFactory.FindUnique("TransmissionOutboundUid", this.transmissionOutboundUid);
			AR_ViewSuperbillAggregateFactory superbillAggregateFactory = new AR_ViewSuperbillAggregateFactory(objectContext);
			// The claim-level amounts (charge, receipt, adjustment, balance, insurance and patient
			// totals) all come from this aggregate row. Its fields are cast to double further
			// down, so the row must exist.
			AR_ViewSuperbillAggregate arbalances = superbillAggregateFactory.FindUnique("SuperbillUid", superbill.SuperbillUid);
			ProviderFactory providerFactory = new ProviderFactory(objectContext);
			// Looked up by ReferringProviderUid whether or not the superbill has a referring
			// provider. It is used only in the referring-provider block at the end.
			Provider referringprovider = providerFactory.FindUnique("PersonUid", superbill.ReferringProviderUid);
			AccountFactory accountfactory = new AccountFactory(objectContext);
			Account account = accountfactory.FindUnique("AccountUid", superbill.AccountUid);
			ViewResponsiblePartyFactory viewresponsiblepartyfactory = new ViewResponsiblePartyFactory(objectContext);
			// Both the view row and the entity below are keyed by the account's responsible party
			// uid. The view supplies only RemoteGuarantorID, and the entity supplies everything
			// else on the guarantor.
			ViewResponsibleParty viewresponsibleparty = viewresponsiblepartyfactory.FindUnique("AccountResponsiblePartyUid", account.AccountResponsiblePartyUid);

			AccountResponsiblePartyFactory accountResponsiblePartyFactory = new AccountResponsiblePartyFactory(objectContext);
			AccountResponsibleParty accountResponsibleParty = accountResponsiblePartyFactory.FindUnique("AccountResponsiblePartyUid", account.AccountResponsiblePartyUid);

			// Fetches the procedure view rows for this superbill ordered by DisplayOrder, so the
			// procedures keep the superbill's display order.
			DynamicQualifier dmq = new DynamicQualifier();
			dmq.AppendCondition("SuperbillUid", superbill.SuperbillUid);
			FetchSpecification<ViewSuperbillProcedure> fsp = new FetchSpecification<ViewSuperbillProcedure>(objectContext);
			fsp.Qualifier = dmq.Qualifer;
			fsp.SortOrderings = new PropertyComparer[] { new PropertyComparer("DisplayOrder", SortDirection.Ascending) };
			var procedurelist = fsp.GetObjects();

			// The claiming provider uid comes from the superbill's aggregate and becomes
			// provideruid. CreateURL appends it after patientuid for claim posts.
			this.provideruid = superbill.SuperbillAggregateSuperbill.ClaimingProviderUid.ToString();
			// Sorted ascending by DisplayOrder, so list index 0 feeds DX1 and index 23 feeds DX24
			// in the claim-level diagnosis fields.
			var sbdiagnoses = superbill.SuperbillDiagnosisSuperbill.GetSortedList("DisplayOrder", SortDirection.Ascending);

			// Returns null rather than an empty list when the superbill note is null, empty or
			// whitespace. Otherwise it returns one note keyed by the superbill uid.
			List<Note2> GetSuperbillNotes()
			{
				List<Note2> notes = new List<Note2>();
				if (string.IsNullOrWhiteSpace(superbill.Notes))
				{
					return null;
				}
				var note = new Note2
				{
					MessageID = transmissionOutboundUid.ToString(),
					Text = superbill.Notes.ToString(),
					RemoteClaimNoteID = superbill.SuperbillUid.ToString(),
					RemoteUserID = transmissionoutbound.LastModifiedByUid.ToString(),
					RemoteUpdatedOn = transmissionoutbound.LastModifiedDate,
				};
				notes.Add(note);
				return notes;
			}
			// For each procedure row, this builds a Procedure with its diagnoses, policy, notes,
			// postings and status. Every step reloads its own entities through factories inside
			// the loop.
			List<Procedure> GetSuperbillProcedures()
			{
				List<Procedure> procedures = new List<Procedure>();
				if (procedurelist == null) { return null; }
				foreach (var Sbprocedure in procedurelist)
				{
					// Nested local function for the current procedure row. It turns each ledger
					// row returned by the GetEKOSPostingInformation query into a Posting.
					List<Posting> GetProcedurePostings()
					{
						List<Posting> postings = new List<Posting>();

						IEntityObjectList<ViewEKOSPostingInformation> sqlpostings = objectContext.FetchEntityList("GetEKOSPostingInformation", "SuperbillProcedureUid", Sbprocedure.SuperbillProcedureUid) as IEntityObjectList<ViewEKOSPostingInformation>;
						foreach (var posting in sqlpostings)
						{
							// PaymentMethod tries the configured map item first and falls back to
							// the built-in CHECK/CASH/Other mapping. Transfer liabilities are
							// filled only for TRAN entries. PaymentByPatient is set only for DIST
							// entries credited to the patient; for example, a CreditAmt of -25
							// gives 25.
							var postingobj = new Posting
							{
								MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
								PostingType = posting.EkosPostingType,
								PaymentMethod = this.GetEKOSPaymentTypeFromMapItem(objectContext, posting.PaymentType) ?? GetdefaultEKOSPaymenttype(posting.PaymentType),
								TransferFrom = posting.EntryType.ToUpper() == "TRAN" ? this.GetEKOSLiability(posting.CreditLiability) : 0,
								TransferTo = posting.EntryType.ToUpper() == "TRAN" ? this.GetEKOSLiability(posting.DebitLiability) : 0,
								TotalAmount = (double)posting.DebitAmt,
								PaymentByPatient = posting.EntryType.ToUpper() == "DIST" && posting.CreditLiability == (int)SuperbillBalances.Liability.LiabilityTypes.Patient ? Math.Abs((double)posting.CreditAmt) : 0,
								ClientDOP = posting.PostingDate,
								RemotePostingID = posting.LedgerUid.ToString(),
								RemoteClientInsurancePlanID = posting.InsurancePlanUid != Guid.Empty ? posting.InsurancePlanUid.ToString() : null,

								RemoteCreatedOn = posting.CreatedDateTime,

							};
							// When the claiming provider on the posting resolves, a provider DTO
							// is attached. It uses the same claim format lookups as Map(Provider)
							// but takes its update stamp from the provider row itself.
							var provider = new ProviderFactory(objectContext).FindUnique("PersonUid", posting.ClaimingProviderUid);
							if (provider != null)
							{
								var provider4postings = new RestClients.EKOS.Objects.DTOs.Provider
								{
									MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
									RemoteProviderID = provider.PersonUid.ToString(),
									LastName = provider.Person.LastName,
									FirstName = provider.Person.FirstName,
									MiddleName = provider.Person.MiddleName,
									MedicaidID = GetClaimFormatValue(objectContext, provider.PersonUid, "MedicaidID"),
									MedicareID = GetClaimFormatValue(objectContext, provider.PersonUid, "MedicareID"),
									BCBSID = GetClaimFormatValue(objectContext, provider.PersonUid, "BCBSID"),
									NPI = provider.NPI,
									TaxID = GetClaimFormatValue(objectContext, provider.PersonUid, "ETIN"),
									ID1Name = "DEA Number",
									ID1Value = provider.DEA,
									RemoteUpdatedOn = provider.LastModifiedDate,
									RemoteUserID = provider.LastModifiedByUid.ToString()
								};
								postingobj.Provider = provider4postings;
							}

							// PAYMENT postings take their source from the credited liability
							// (patient or insurance). Every other posting type is reported as a
							// CLAIM source.
							postingobj.PaymentSource = postingobj.PostingType == (int)Posting.PostingTypes.PAYMENT ? GetEKOSPaymentsource(posting.CreditLiability) : (int)Posting.PaymentSources.CLAIM;
							// Only ADJS entries carry an AdjustmentAmount, taken from DebitAmt.
							// The comparison is case-sensitive here, unlike the upper-cased TRAN
							// and DIST checks in the initializer.
							if (posting.EntryType == "ADJS")
							{
								postingobj.AdjustmentAmount = (double)posting.DebitAmt;
							}
							else
							{
								postingobj.AdjustmentAmount = null;
							}

							// Allocation rules: anything that is not DIST, or that is credited to
							// the patient, passes through. A voided DIST is omitted. A DIST
							// credited to primary insurance is allocated to primary. Other DIST
							// entries pass through. Example: a DIST to secondary insurance with no
							// void gives PASSTHROUGH.
							if (posting.EntryType != "DIST" || posting.CreditLiability == (int)SuperbillBalances.Liability.LiabilityTypes.Patient)
							{
								postingobj.PaymentAlloctionType = (int)Posting.PaymentAlloctionTypes.PASSTHROUGH;
							}
							else if (posting.VoidLedgerUid != Guid.Empty)
							{
								postingobj.PaymentAlloctionType = (int)Posting.PaymentAlloctionTypes.OMIT;
							}
							else if (posting.CreditLiability == (int)SuperbillBalances.Liability.LiabilityTypes.PrimaryInsurance)
							{
								postingobj.PaymentAlloctionType = (int)Posting.PaymentAlloctionTypes.PRIMARYINSURANCE;
							}
							else
							{
								postingobj.PaymentAlloctionType = (int)Posting.PaymentAlloctionTypes.PASSTHROUGH;
							}
							postings.Add(postingobj);
						}
						return postings;
					}


					SuperbillProcedureFactory superbillProcedureFactory = new SuperbillProcedureFactory(objectContext);
					// The entity behind the view row is needed for its Notes and for the 24
					// DiagnosisPointer properties, which are read by name.
					SuperbillProcedure superbillprocedure = superbillProcedureFactory.FindUnique("SuperbillProcedureUid", Sbprocedure.SuperbillProcedureUid);
					List<ProcedureNote> GetProcedureNotes()
					{
						List<ProcedureNote> notes = new List<ProcedureNote>();
						// Returns null when the procedure has no note. An empty but non-null note
						// still gives a one-item list.
						if (superbillprocedure.Notes == null)
						{
							return null;
						}
						var note = new ProcedureNote
						{
							MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
							Text = superbillprocedure.Notes.ToString(),
							RemoteProcedureNoteID = superbillprocedure.SuperbillProcedureUid.ToString(),
							RemoteProcedureID = superbillprocedure.SuperbillProcedureUid.ToString()
						};
						notes.Add(note);
						return notes;
					}
					// Loaded once per procedure, though every procedure row has the same
					// SuperbillUid. It supplies CurrentLiabilityOwner for Status.
					SuperbillAggregateFactory superbillAggregateFactory = new SuperbillAggregateFactory(objectContext);
					SuperbillAggregate aggregate = superbillAggregateFactory.FindUnique("SuperbillUid", Sbprocedure.SuperbillUid);

					AR_ViewSuperbillProcedureAggregateFactory aggregateFactory = new AR_ViewSuperbillProcedureAggregateFactory(objectContext);
					AR_ViewSuperbillProcedureAggregate arprocedurebalances = aggregateFactory.FindUnique("SuperbillProcedureUid", Sbprocedure.SuperbillProcedureUid);
					ViewARBatchFactory batchFactory = new ViewARBatchFactory(objectContext);
					// A procedure with no batch row gets a null DOP instead of a GL date.
					ViewARBatch batch = batchFactory.FindUnique("ARBatchUid", Sbprocedure.ArBatchUid);
					// Each DXn is resolved by looking up the superbill diagnosis whose
					// DisplayOrder equals the pointer value. Convert.ToInt16 turns a null property
					// into 0, which yields null. Example: DiagnosisPointer1 = 2 gives the Code10
					// of the diagnosis with DisplayOrder 2. IsGuarantorSelf and IsInCollection
					// come from the account and responsible party shared by all procedures.
					Procedure procedure = new Procedure
					{
						MessageID = transmissionoutbound.TransmissionOutboundUid.ToString(),
						Comment = null,
						CPTCode = Sbprocedure.Code,
						Modifier = Sbprocedure.Modifiers,
						Units = Sbprocedure.Units.ToString(),
						PlaceOfService = Sbprocedure.ServiceSiteName,
						IsGuarantorSelf = account.ResponsiblePartyRelationship?.Name.ToUpper() == "SELF" ? true : false,
						Status = GetEKOSLiability(aggregate.CurrentLiabilityOwner),
						DOP = batch != null ? batch.GLDate : (DateTime?)null,
						ChargeAmount = (double)arprocedurebalances.Liability,
						ReceiptAmount = (double)arprocedurebalances.Distribution,
						AdjustAmount = (double)arprocedurebalances.Adjustment,
						Balance = (double)arprocedurebalances.LiabilityBalance,
						ApprovedAmount = (double)Sbprocedure.TotalAllowed,
						DOS = Sbprocedure.ProcedureServiceDateStart,
						DX1 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer1"))),
						DX2 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer2"))),
						DX3 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer3"))),
						DX4 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer4"))),
						DX5 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer5"))),
						DX6 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer6"))),
						DX7 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer7"))),
						DX8 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer8"))),
						DX9 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer9"))),
						DX10 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer10"))),
						DX11 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer11"))),
						DX12 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer12"))),
						DX13 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer13"))),
						DX14 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer14"))),
						DX15 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer15"))),
						DX16 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer16"))),
						DX17 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer17"))),
						DX18 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer18"))),
						DX19 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer19"))),
						DX20 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer20"))),
						DX21 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer21"))),
						DX22 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer22"))),
						DX23 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer23"))),
						DX24 = GetSuperbillDiagnosisForPointer(objectContext, Sbprocedure.SuperbillUid, Convert.ToInt16(superbillprocedure.GetProperty("DiagnosisPointer24"))),
						PrimaryBilledDate = superbill.SuperbillAggregateSuperbill.FirstFiledDate,
						SecondaryBilledDate = superbill.SuperbillAggregateSuperbill.LastFiledDate,
						IsPrimaryBilledElectronic = false,
						IsSecondaryBilledElectronic = false,
						IsTertiaryBilledElectronic = (bool?)false,

						IsNonPar = false,
						LastStatementDate = accountResponsibleParty.LastStatementDate,
						CollectionTransferDate = accountResponsibleParty.DateEnteredCollections,
						IsInCollection = accountResponsibleParty.DateEnteredCollections != (NeoDate)null ? true : false,
						RemoteProcedureID = Sbprocedure.SuperbillProcedureUid.ToString(),

						RemoteUpdatedOn = Sbprocedure.LastModifiedDate,
						RemoteUserID = Sbprocedure.LastModifiedByUid.ToString(),
						Policy = GetProcedurePatientPolicies(objectContext, transmissionOutboundUid, patientid, Sbprocedure.SuperbillProcedureUid),
						Notes = GetProcedureNotes()
					};
					// Status and postings are set after construction. All procedures on one claim
					// share the same status, which is derived from the superbill.
					procedure.ProcedureStatusID = GetProcedureStatus(objectContext, superbill);
					procedure.ProcedureSubStatusName = superbill.SuperbillStatus?.Name;
					procedure.Postings = GetProcedurePostings();

					// The plan block copies the ClientSystemPlan of the procedure's policy. It is
					// added only when GetProcedurePatientPolicies found a row.
					if (procedure?.Policy?.ClientSystemPlan != null)
					{
						procedure.PlanSentByClientSystem = new PlanSentByClientSystem
						{
							MessageID = transmissionOutboundUid.ToString(),
							Name = procedure?.Policy?.ClientSystemPlan.Name,
							Address = procedure?.Policy?.ClientSystemPlan.Address,
							City = procedure?.Policy?.ClientSystemPlan.City,
							State = procedure?.Policy?.ClientSystemPlan.State,
							Zip = procedure?.Policy?.ClientSystemPlan.Zip,
							PhoneNumber = procedure?.Policy?.ClientSystemPlan.PhoneNumber,
							PhoneTypeName = procedure?.Policy?.ClientSystemPlan.PhoneTypeName,
							Carrier = procedure?.Policy?.ClientSystemPlan.Carrier,
							RemoteCarrierID = procedure?.Policy?.ClientSystemPlan.RemoteCarrierID,
							CarrierClass = procedure?.Policy?.ClientSystemPlan.CarrierClass,
							RemoteClientInsurancePlanID = procedure?.Policy?.ClientSystemPlan.RemoteClientInsurancePlanID,
							IsPartA = procedure.Policy.ClientSystemPlan.IsPartA,
							IsPartB = procedure.Policy.ClientSystemPlan.IsPartB,
							IsMedicare = procedure.Policy.ClientSystemPlan.IsMedicare,
							IsMedicaid = procedure.Policy.ClientSystemPlan.IsMedicaid,
							IsWC = procedure.Policy.ClientSystemPlan.IsWC,
							IsBCBS = procedure.Policy.ClientSystemPlan.IsBCBS,
							IsLocalPlan = procedure.Policy.ClientSystemPlan.IsLocalPlan,
							RemoteUserID = procedure.Policy.ClientSystemPlan.RemoteUserID,
							RemoteUpdatedOn = procedure.Policy.ClientSystemPlan.RemoteUpdatedOn
						};
					}
					procedures.Add(procedure);
				}
				return procedures;

			}
			// Uses zero-based positions in the sorted diagnosis list. For example, with three
			// diagnoses, positions 0 to 2 give DX1 to DX3, and positions 3 and above return null
			// because Count <= pointer.
			string Getsuperbilldiagnosis(int DiagnosisPointer)
			{
				if (sbdiagnoses.Count <= DiagnosisPointer) { return null; }
				return sbdiagnoses[DiagnosisPointer].Code10;
			}

			Guarantor guarantor = new Guarantor();
			guarantor.MessageID = transmissionoutbound.TransmissionOutboundUid.ToString();
			// RemotePatientID is the superbill's patient only when the account relationship name
			// upper-cases to "SELF". Otherwise it is null.
			guarantor.RemotePatientID = account.ResponsiblePartyRelationship != null && account.ResponsiblePartyRelationship?.Name != null && account.ResponsiblePartyRelationship?.Name.ToUpper() == "SELF" ? superbill.PatientUid.ToString() : null;
			guarantor.Active = !accountResponsibleParty.Inactive;
			guarantor.Relation = account.ResponsiblePartyRelationship?.Name;
			guarantor.RemoteGuarantorID = viewresponsibleparty.AccountResponsiblePartyUid.ToString();
			guarantor.RemoteUpdatedOn = accountResponsibleParty.LastModifiedDate;
			guarantor.RemoteUserID = accountResponsibleParty.LastModifiedByUid.ToString();

			// Same person-or-corporation split as Map(AccountResponsibleParty). A change to either
			// block should be mirrored in the other.
			if (IsAccountResponsiblePartyPerson(accountResponsibleParty))
			{
				guarantor.Name = accountResponsibleParty.Person.Name;
				guarantor.FirstName = accountResponsibleParty.Person.FirstName;
				guarantor.LastName = accountResponsibleParty.Person.LastName;
				guarantor.MiddleName = accountResponsibleParty.Person.MiddleName;
				string address = accountResponsibleParty.Person.Address1.FullAddressSingleLine;
				guarantor.Address1 = accountResponsibleParty.Person.Address1?.Address1;
				guarantor.Address2 = accountResponsibleParty.Person.Address1?.Address2;
				guarantor.City = accountResponsibleParty.Person.Address1?.City;
				guarantor.State = accountResponsibleParty.Person.Address1?.State;
				guarantor.Zip = accountResponsibleParty.Person.Address1?.Zip;
				guarantor.Address = CleanUpAddressString(address);
				guarantor.Telephone = accountResponsibleParty.Person.Phone1?.PhoneNumber;
				guarantor.PhoneTypeName = accountResponsibleParty.Person.Phone1?.PhoneType;
				guarantor.DOB = (accountResponsibleParty.Person.Birthdate.ToString() != DateTime.MinValue.ToString() ? accountResponsibleParty.Person.Birthdate : (NeoDate)null);
				guarantor.Gender = accountResponsibleParty.Person.Gender?.ANSICode;
				guarantor.SSN = accountResponsibleParty.Person.SocialSecurityNumber;
				guarantor.Email = accountResponsibleParty.Person.Email1;
			}
			else
			{

				CorporationFactory corporationFactory = new CorporationFactory(objectContext);
				Corporation corporation = corporationFactory.FindUnique("CorporationUid", accountResponsibleParty.CorporationUid);

				guarantor.Name = corporation.Name;
				guarantor.Address = CleanUpAddressString(corporation.Address.FullAddressSingleLine);
				guarantor.Address1 = corporation.Address?.Address1;
				guarantor.Address2 = corporation.Address?.Address2;
				guarantor.City = corporation.Address?.City;
				guarantor.State = corporation.Address?.State;
				guarantor.Zip = corporation.Address?.Zip;
				guarantor.Telephone = corporation.Phone1?.PhoneNumber;
				guarantor.PhoneTypeName = corporation.Phone1?.PhoneType;
				guarantor.DOB = null;
				guarantor.Gender = null;
				guarantor.SSN = null;
				guarantor.Email = corporation.Email1;
			}
			// Claim-level record. IsComplete is always true, while ApprovedAmount,
			// PaymentFromCurrentInsurance and PaymentReceivedAtFrontOffice are always null.
			EKOSSuperbill superbill1 = new EKOSSuperbill();
			superbill1.MessageID = transmissionoutbound.TransmissionOutboundUid.ToString();
			superbill1.IsComplete = true;
			superbill1.Charge = (double)arbalances.Liability;
			superbill1.ApprovedAmount = null;
			superbill1.Receipt = (double)arbalances.Distribution;
			superbill1.AdjustmentAmount = (double)arbalances.Adjustment;
			superbill1.Balance = (double)arbalances.LiabilityBalance;
			superbill1.PaymentFromCurrentInsurance = null;
			superbill1.TotalInsurancePayment = (double)arbalances.AssignedAdjustment;
			superbill1.TotalPatientPayment = (double)arbalances.UnAssignedAdjustment;
			superbill1.PaymentReceivedAtFrontOffice = null;
			// Settled when the transmission is the settle event or the remaining liability is
			// zero. Example: Description "SUPERBILLCLAIMSETTLED" with a balance of 40 gives true,
			// and any other description with a balance of 0 also gives true.
			superbill1.IsSettled = transmissionoutbound.Description == "SUPERBILLCLAIMSETTLED" || arbalances.LiabilityBalance == 0 ? true : false;
			// Each insurance plan id is null when that coverage level or its person plan is
			// missing.
			superbill1.PrimaryRemoteClientInsurancePlanID = superbill.CurrentPrimaryAccountInsurance?.PersonInsurancePlan?.InsurancePlanUid.ToString();
			superbill1.SecondaryRemoteClientInsurancePlanID = superbill.CurrentSecondaryAccountInsurance?.PersonInsurancePlan?.InsurancePlanUid.ToString();
			superbill1.TertiaryRemoteClientInsurancePlanID = superbill.CurrentTertiaryAccountInsurance?.PersonInsurancePlan?.InsurancePlanUid.ToString();
			superbill1.ExternalID = superbill.ExternalID;
			superbill1.RemoteClaimID = superbill.SuperbillUid.ToString();
			superbill1.DX1 = Getsuperbilldiagnosis(0);
			superbill1.DX2 = Getsuperbilldiagnosis(1);
			superbill1.DX3 = Getsuperbilldiagnosis(2);
			superbill1.DX4 = Getsuperbilldiagnosis(3);
			superbill1.DX5 = Getsuperbilldiagnosis(4);
			superbill1.DX6 = Getsuperbilldiagnosis(5);
			superbill1.DX7 = Getsuperbilldiagnosis(6);
			superbill1.DX8 = Getsuperbilldiagnosis(7);
			superbill1.DX9 = Getsuperbilldiagnosis(8);
			superbill1.DX10 = Getsuperbilldiagnosis(9);
			superbill1.DX11 = Getsuperbilldiagnosis(10);
			superbill1.DX12 = Getsuperbilldiagnosis(11);
			superbill1.DX13 = Getsuperbilldiagnosis(12);
			superbill1.DX14 = Getsuperbilldiagnosis(13);
			superbill1.DX15 = Getsuperbilldiagnosis(14);
			superbill1.DX16 = Getsuperbilldiagnosis(15);
			superbill1.DX17 = Getsuperbilldiagnosis(16);
			superbill1.DX18 = Getsuperbilldiagnosis(17);
			superbill1.DX19 = Getsuperbilldiagnosis(18);
			superbill1.DX20 = Getsuperbilldiagnosis(19);
			superbill1.DX21 = Getsuperbilldiagnosis(20);
			superbill1.DX22 = Getsuperbilldiagnosis(21);
			superbill1.DX23 = Getsuperbilldiagnosis(22);
			superbill1.DX24 = Getsuperbilldiagnosis(23);

			// Hospitalization dates use the same string comparison with DateTime.MinValue as the
			// birthdates, so an unset date is sent as null.
			superbill1.AdmissionDate = (superbill.HospitalizationStartDate.ToString() != DateTime.MinValue.ToString() ? superbill.HospitalizationStartDate : (NeoDate)null);
			superbill1.DischargeDate = (superbill.HospitalizationEndDate.ToString() != DateTime.MinValue.ToString() ? superbill.HospitalizationEndDate : (NeoDate)null);
			superbill1.RemoteUpdatedOn = transmissionoutbound.LastModifiedDate;
			superbill1.RemoteUserID = transmissionoutbound.LastModifiedByUid.ToString();
			superbill1.authCodeCarrier1 = superbill.PriorAuthorizationCode;
			superbill1.authCodeCarrier2 = superbill.PriorAuthorizationCode_InsuranceCarrier2;
			superbill1.authCodeCarrier3 = superbill.PriorAuthorizationCode_InsuranceCarrier3;
			// The flag is the inverse of AuthReferralIndicator: an indicator of false sends true.
			superbill1.isReferralCode = superbill.AuthReferralIndicator ? false : true;
			superbill1.Guarantor = guarantor;
			superbill1.Procedures = GetSuperbillProcedures();

			superbill1.Notes = GetSuperbillNotes();
			// The block is entered based on the navigation property, but its fields come from the
			// provider found earlier by ReferringProviderUid. The claim format lookups and update
			// fields dereference that provider without a null check.
			if (superbill.ReferringProvider != null)
			{
				ReferringProvider referringProvider = new ReferringProvider();
				referringProvider.MessageID = transmissionoutbound.TransmissionOutboundUid.ToString();
				referringProvider.RemoteReferringProviderID = referringprovider?.PersonUid.ToString();
				referringProvider.LastName = referringprovider?.Person.LastName;
				referringProvider.FirstName = referringprovider?.Person.FirstName;
				referringProvider.MiddleName = referringprovider?.Person.MiddleName;
				referringProvider.MedicaidID = GetClaimFormatValue(objectContext, referringprovider.PersonUid, "MedicaidID");
				referringProvider.MedicareID = GetClaimFormatValue(objectContext, referringprovider.PersonUid, "MedicareID");
				referringProvider.BCBSID = GetClaimFormatValue(objectContext, referringprovider.PersonUid, "BCBSID");
				referringProvider.NPI = referringprovider?.NPI;
				referringProvider.Taxonomy = referringprovider?.Specialty?.Name;
				referringProvider.TaxID = GetClaimFormatValue(objectContext, referringprovider.PersonUid, "ETIN");
				referringProvider.ID1Name = "DEA Number";
				referringProvider.ID1Value = referringprovider?.DEA;
				referringProvider.RemoteUpdatedOn = referringprovider.LastModifiedDate;
				referringProvider.RemoteUserID = referringprovider.LastModifiedByUid.ToString();
				superbill1.Referringprovider = referringProvider;
			}
			return superbill1;
		}
		/// <summary>
		/// Removes CR and LF characters without putting a separator in their place. For example,
		/// "12 Main St\r\nApt 4" becomes "12 Main StApt 4". Null passes through as null.
		/// </summary>
		public string CleanUpAddressString(string Address)
		{
			if (Address == null) { return null; }
			return Address.Replace("\n", "").Replace("\r", "");
		}
		/// <summary>
		/// Finds the first claim format value of the given kind for a provider. An unknown kind or
		/// a missing row gives null.
		/// </summary>
		private string GetClaimFormatValue(ObjectContext objectContext, Guid PersonUid, string sType)
		{
			Guid guid = GetClaimFormatValueTypeUid(sType);
			if (guid == Guid.Empty) { return null; }
			ClaimFormatValueFactory fac = new ClaimFormatValueFactory(objectContext);
			// The first matching row wins when a provider has several values of the same kind.
			ClaimFormatValue claimvalue = fac.FindFirst("ProviderUid = {0} AND ClaimFormatValueTypeUid = {1}", PersonUid, guid);
			if (claimvalue == null) { return null; }
			return claimvalue.Value;
		}

		/// <summary>
		/// Turns a kind name into its system ClaimFormatValueType uid. The match is exact and
		/// case-sensitive, and any name not listed returns Guid.Empty.
		/// </summary>
		private Guid GetClaimFormatValueTypeUid(string sType)
		{
			Guid id = Guid.Empty;
			switch (sType)
			{
				case "DEA":
					id = SystemGuid.DEAClaimFormatValueTypeUid;
					break;
				case "NPI":
					id = SystemGuid.NPIClaimFormatValueTypeUid;
					break;
				case "MedicaidID":
					id = SystemGuid.MedicaidProviderIDClaimFormatValueTypeUid;
					break;
				case "MedicareID":
					id = SystemGuid.MedicareProviderNumberClaimFormatValueTypeUid;
					break;
				case "BCBSID":
					id = SystemGuid.BCBSProviderIDClaimFormatValueTypeUid;
					break;
				case "ETIN":
					id = SystemGuid.ETINClaimFormatValueTypeUid;
					break;
			}
			return id;
		}

		/// <summary>
		/// True exactly when PersonUid is non-empty. Both guarantor mappings use this to choose
		/// between the person and corporation branches.
		/// </summary>
		public bool IsAccountResponsiblePartyPerson(AccountResponsibleParty accountResponsibleParty)
		{
			if (accountResponsibleParty.PersonUid != Guid.Empty)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Pointer 0 means "no diagnosis" and makes no database call. Any other value selects the
		/// diagnosis whose DisplayOrder equals it, and gives null if none exists.
		/// </summary>
		public static string GetSuperbillDiagnosisForPointer(ObjectContext objectContext, Guid superbillUid, short DiagnosisPointer)
		{
			if (DiagnosisPointer != 0)
			{
				SuperbillDiagnosisFactory fac = new SuperbillDiagnosisFactory(objectContext);
				var sbdiagnosis = fac.FindFirst("SuperbillUid = {0} AND DisplayOrder = {1}", superbillUid, DiagnosisPointer);
				return sbdiagnosis?.Code10;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Works out the EKOS procedure status from the superbill status. An empty status gives
		/// null. A void-failed status falls back to the status before the void attempt. If the
		/// direct mapping gives nothing, a configured map-item translation is tried next.
		/// </summary>
		public int? GetProcedureStatus(ObjectContext objectContext, Superbill superbill)
		{
			if (superbill.SuperbillStatusUid == Guid.Empty) { return null; }

			// Example: for a superbill in ClaimVoidFailed whose previous status was Filed,
			// GetPreviousSuperbillstatus returns the Filed uid, and the result is SUBMITTED.
			int? status = superbill.SuperbillStatusUid != SystemGuid.ListSuperbillStatus_ClaimVoidFailed ? this.GetSuperbillStatus(superbill.SuperbillStatusUid) : this.GetSuperbillStatus(GetPreviousSuperbillstatus(objectContext, superbill.SuperbillUid));
			// The map-item fallback keys on the current superbill status uid, not the previous
			// one. The translated uid must itself be one that GetSuperbillStatus recognises, or
			// the result stays null.
			if (status == null)
			{
				MapSourceFactory ms = new MapSourceFactory(objectContext);
				var mapsource = ms.FindUnique("MapSourceUid={0} and Inactive={1}", "ACB1C24D-992C-4DDC-ACEE-4BBE84C0FD5A", "0");
				if (mapsource == null) { return null; }
				MapItemFactory factory = new MapItemFactory(objectContext);
				var mapitem = factory.FindFirst("MapSourceUid={0} and FindTableFromItemUid={1}", mapsource.MapSourceUid, superbill.SuperbillStatusUid);
				if (mapitem == null) { return null; }
				return this.GetSuperbillStatus(mapitem.FindTableToItemUid);
			}
			return status;
		}

		/// <summary>
		/// Runs the stored procedure GetSuperbillPreviousStatus to find the status the superbill
		/// had before it moved to ClaimVoidFailed. A null result or one that will not parse gives
		/// null, which GetSuperbillStatus turns into null.
		/// </summary>
		public Guid? GetPreviousSuperbillstatus(ObjectContext objectContext, Guid superbillUid)
		{
			string sql = @"execute GetSuperbillPreviousStatus @SuperbillUid, @ToSuperbillStatusUid";
			DbObjectContextCommand cmd = new DbObjectContextCommand(sql);
			cmd.AddParameter("@SuperbillUid", superbillUid);
			cmd.AddParameter("@ToSuperbillStatusUid", SystemGuid.ListSuperbillStatus_ClaimVoidFailed);
			object Result = objectContext.ExecuteScalar(cmd);

			Guid uid;
			if (Result != null && Guid.TryParse(Result.ToString(), out uid))
				return uid;
			return null;
		}
		/// <summary>
		/// Fixed mapping from superbill status uids to EKOS procedure statuses. Ready to Submit,
		/// Ready to Review and Preliminary map to IN_PROGRESS. Rejected and ERA Claim Rejected map
		/// to DENIED. Complete, Filed, Pending Patient Payment and Refiled each map to their own
		/// status. Null, empty or any other uid gives null.
		/// </summary>
		public int? GetSuperbillStatus(Guid? SuperbillStatus)
		{
			if (SuperbillStatus == Guid.Empty || SuperbillStatus == null)
				return null;

			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Ready_to_Submit)
				return (int)Procedure.ProcedureStatus.IN_PROGRESS;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Ready_to_Review)
				return (int)Procedure.ProcedureStatus.IN_PROGRESS;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Preliminary)
				return (int)Procedure.ProcedureStatus.IN_PROGRESS;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Rejected)
				return (int)Procedure.ProcedureStatus.DENIED;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_ERA_Claim_Rejected)
				return (int)Procedure.ProcedureStatus.DENIED;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Complete)
				return (int)Procedure.ProcedureStatus.COMPLETE;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Filed)
				return (int)Procedure.ProcedureStatus.SUBMITTED;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Pending_Patient_Payment)
				return (int)Procedure.ProcedureStatus.PENDING;
			if (SuperbillStatus == SystemGuid.ListSuperbillStatus_Refiled)
				return (int)Procedure.ProcedureStatus.RESUBMITTED;
			return null;
		}
		/// <summary>
		/// Looks up the payment type name in an active map source. The matching item's
		/// SubstitutionText is the EKOS code.
		/// </summary>
		public int? GetEKOSPaymentTypeFromMapItem(ObjectContext objectContext, string Paymenttype)
		{
			MapSourceFactory ms = new MapSourceFactory(objectContext);
			var mapsource = ms.FindUnique("MapSourceUid={0} and Inactive={1}", "22ED8F1C-DE0D-42D8-926F-E7542F78FAF5", "0");
			if (mapsource == null) { return null; }
			MapItemFactory factory = new MapItemFactory(objectContext);
			var mapitem = factory.FindFirst("MapSourceUid={0} and MapItemFromName={1}", mapsource.MapSourceUid, Paymenttype);
			if (mapitem == null) { return null; }
			// A SubstitutionText that is not an integer makes int.Parse throw, which stops the
			// whole posting mapping.
			return int.Parse(mapitem.SubstitutionText);
		}
		/// <summary>
		/// The fallback when no map item applies. The match is case-insensitive, so "check" gives
		/// Check. Blank or unrecognised names give Other.
		/// </summary>
		public int GetdefaultEKOSPaymenttype(string Paymenttype)
		{
			if (string.IsNullOrWhiteSpace(Paymenttype)) { return (int)Posting.PostingMethod.Other; };
			switch (Paymenttype.ToUpper())
			{
				case "CHECK":
					return (int)Posting.PostingMethod.Check;
				case "CASH":
					return (int)Posting.PostingMethod.Cash;
				default:
					return (int)Posting.PostingMethod.Other;
			}
		}
		/// <summary>
		/// Turns an internal liability type into the EKOS liability owner. Values outside patient
		/// and primary, secondary or tertiary insurance give NONE.
		/// </summary>
		public int GetEKOSLiability(int liability)
		{
			switch (liability)
			{
				case (int)SuperbillBalances.Liability.LiabilityTypes.Patient:
					return (int)Procedure.LiabilityOwner.PATIENT;
				case (int)SuperbillBalances.Liability.LiabilityTypes.PrimaryInsurance:
					return (int)Procedure.LiabilityOwner.PRIMARYINSURANCE;
				case (int)SuperbillBalances.Liability.LiabilityTypes.SecondaryInsurance:
					return (int)Procedure.LiabilityOwner.SECONDARYINSURANCE;
				case (int)SuperbillBalances.Liability.LiabilityTypes.TertiaryInsurance:
					return (int)Procedure.LiabilityOwner.TERTIARYINSURANCE;
				default:
					return (int)Procedure.LiabilityOwner.NONE;
			}
		}
		/// <summary>
		/// A patient liability counts as a PATIENT source. Every other liability value, including
		/// unknown ones, counts as INSURANCE.
		/// </summary>
		public int GetEKOSPaymentsource(int liability)
		{
			if (liability == (int)SuperbillBalances.Liability.LiabilityTypes.Patient)
				return (int)Posting.PaymentSources.PATIENT;
			return (int)Posting.PaymentSources.INSURANCE;
		}
		/// <summary>
		/// Runs the procedure-specific insurance query and maps only the first row it returns. No
		/// rows give null, which also stops the PlanSentByClientSystem block in Map(Superbill) from
		/// running.
		/// </summary>
		public Policy GetProcedurePatientPolicies(ObjectContext objectContext, Guid TransmissionOutboundUid, Guid PatientUid, Guid SuperbillProcedureUid)
		{

			// The TransmissionOutboundUid parameter fills MessageID, while the plan below uses the
			// instance field. Both normally hold the same uid in this file's calls.
			IEntityObjectList<ViewEKOSInsuranceInformation> sqlpolicies = objectContext.FetchEntityList("GetEKOSProcedureInsuranceInformation", "PersonUid", PatientUid, "SuperbillProcedureUid", SuperbillProcedureUid) as IEntityObjectList<ViewEKOSInsuranceInformation>;
			// The return inside the loop means at most one Policy is produced, whatever the query
			// returns.
			foreach (var policy in sqlpolicies)
			{
				Policy policyobj = new Policy
				{
					MessageID = TransmissionOutboundUid.ToString(),
					RemotePatientPolicyID = policy.Uid.ToString(),
					RemoteSubscriberID = policy.RemoteSubscriberID.ToString(),
					SubscriberDOB = policy.SubscriberDOB,
					SubscriberAddress = policy.SubscriberAddress?.Address1,
					SubscriberAddress1 = policy.SubscriberAddress?.Address1,
					SubscriberAddress2 = policy.SubscriberAddress?.Address2,
					SubscriberCity = policy.SubscriberAddress?.City,
					SubscriberState = policy.SubscriberAddress?.State,
					SubscriberZip = policy.SubscriberAddress?.Zip,
					SubscriberGender = policy.SubscriberGender,
					SubscriberName = policy.SubscriberName,
					SubscriberLastName = policy.SubscriberLastName,
					SubscriberFirstName = policy.SubscriberFirstName,
					SubscriberMiddleName = policy.SubscriberMiddleName,
					SubscriberRelation = policy.SubscriberRelation,
					IsSubscriberSelf = policy.IsSubscriberSelf == 1,
					PolicyNumber = policy.PolicyNumber,
					GroupNumber = policy.GroupNumber,
					EffectiveFrom = policy.EffectiveFrom,
					ExpiryDate = policy.ExpiryDate,
					ClientSystemPlan = getClientSystemPlan(policy, transmissionOutboundUid)
				};
				return policyobj;
			}
			return null;
		}
		/// <summary>
		/// Copies a policy view row into a ClientSystemPlan. Its flags follow the same AccountType
		/// rules as the patient policy mapping.
		/// </summary>
		public ClientSystemPlan getClientSystemPlan(ViewEKOSInsuranceInformation viewEKOSInsuranceInformation, Guid transmissionOutboundUid)
		{
			ClientSystemPlan clientsystemplan = new ClientSystemPlan
			{
				MessageID = transmissionOutboundUid.ToString(),
				Name = viewEKOSInsuranceInformation.Name,
				Address = viewEKOSInsuranceInformation.Address,
				State = viewEKOSInsuranceInformation.State,
				City = viewEKOSInsuranceInformation.City,
				Zip = viewEKOSInsuranceInformation.Zip,
				PhoneNumber = viewEKOSInsuranceInformation.Phone,
				PhoneTypeName = viewEKOSInsuranceInformation.PhoneTypeName,
				Carrier = viewEKOSInsuranceInformation.Carrier,
				RemoteCarrierID = viewEKOSInsuranceInformation.CarrierID.ToString(),
				CarrierClass = viewEKOSInsuranceInformation.AccountType,
				RemoteClientInsurancePlanID = viewEKOSInsuranceInformation.InsurancePlanUid.ToString(),
				RemoteUserID = viewEKOSInsuranceInformation.LastModifiedByUid != Guid.Empty ? viewEKOSInsuranceInformation.LastModifiedByUid.ToString() : null,
				RemoteUpdatedOn = viewEKOSInsuranceInformation.LastModifiedDate,
				EDIBillingID = viewEKOSInsuranceInformation.EDIBillingID
			};
			// The code is upper-cased before matching, and null takes the default branch. For
			// example, "mb" sets IsPartB and IsMedicare, and "XX" clears every flag.
			switch (viewEKOSInsuranceInformation.AccountType?.ToUpper())
			{
				case "MA":
					clientsystemplan.IsPartA = true;
					clientsystemplan.IsMedicare = true;
					break;
				case "MB":
					clientsystemplan.IsPartB = true;
					clientsystemplan.IsMedicare = true;
					break;
				case "WC":
					clientsystemplan.IsWC = true;
					break;
				case "MC":
					clientsystemplan.IsMedicaid = true;
					break;
				case "BL":
					clientsystemplan.IsBCBS = true;
					break;
				default:
					clientsystemplan.IsPartA = false;
					clientsystemplan.IsPartB = false;
					clientsystemplan.IsWC = false;
					clientsystemplan.IsMedicare = false;
					clientsystemplan.IsMedicaid = false;
					clientsystemplan.IsBCBS = false;
					clientsystemplan.IsLocalPlan = false;
					break;
			}
			return clientsystemplan;
		}
		/// <summary>
		/// The claim-note payload is just the raw superbill Notes, keyed by the superbill uid and
		/// stamped from the transmission row. Unlike GetSuperbillNotes, a blank note is still sent.
		/// </summary>
		private EKOSSuperbillClaimNote MapClaimNote(Superbill superbill, ObjectContext objectContext)
		{
			if (superbill == null)
				return null;

			TransmissionOutboundFactory transmissionOutboundFactory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound to = transmissionOutboundFactory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);

			EKOSSuperbillClaimNote claimnote = new EKOSSuperbillClaimNote
			{
				MessageID = transmissionOutboundUid.ToString(),
				Text = superbill.Notes,
				RemoteClaimNoteID = superbill.SuperbillUid.ToString(),
				RemoteUserID = to.LastModifiedByUid.ToString(),
				RemoteUpdatedOn = to.LastModifiedDate
			};

			return claimnote;
		}

		/// <summary>
		/// Builds the relative resource path for a request. The pattern is resource/partner/client,
		/// extended by object uids depending on type and method. It returns false when the partner
		/// or client is missing, when a required uid is empty, or when the type has no resource.
		/// </summary>
		public bool CreateURL(ObjectContext objectContext, CorepointRequest request, out string path)
		{
			TransmissionOutboundFactory factory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound to = factory.FindUnique("TransmissionOutboundUid", transmissionOutboundUid);
			string partnerid = integrationPartner.PartnerID;
			string clientid = integrationPartner.ClientID;
			string referenceid = to.ForeignObjectUid.ToString();
			Dictionary<CorepointRequest.EKOSObjectType, string> DictEKOSResources = new Dictionary<CorepointRequest.EKOSObjectType, string>
{
	  {
		CorepointRequest.EKOSObjectType.PATIENT,
		"ekosapi/Patients"
	  },
	  {
		CorepointRequest.EKOSObjectType.PROVIDER,
		"ekosapi/Providers"
	  },
	  {
		CorepointRequest.EKOSObjectType.SUPERBILL,
		"ekosapi/Claims"
	  },
	  {
		CorepointRequest.EKOSObjectType.SUPERBILLCLAIMNOTE,
		"ekosapi/ClaimNotes"
	  },
	  {
		CorepointRequest.EKOSObjectType.GUARANTOR,
		"ekosapi/Guarantors"
	  }
};
			// Checked before the lookup, so a missing PartnerID or ClientID always fails with a
			// null path.
			if (string.IsNullOrEmpty(partnerid) || string.IsNullOrEmpty(clientid))
			{
				path = null;
				return false;
			}
			// An unknown Type leaves resourcename null. The path then starts with "/", but the
			// final return still reports false.
			bool isvalidurl = DictEKOSResources.TryGetValue(request.Type, out var resourcename);
			// Example: a PATIENT request with partner "P1" and client "C1" gives
			// "ekosapi/Patients/P1/C1".
			path = resourcename + "/" + partnerid + "/" + clientid;
			// NONE is treated like POST. PUT or any other method keeps the base path unchanged.
			if (request.Method == CommonBase.HTTPMethod.NONE || request.Method == CommonBase.HTTPMethod.POST)
			{
				switch (request.Type)
				{
					case CorepointRequest.EKOSObjectType.SUPERBILL:
						// Claims need both uids stored by Map(Superbill). Without them the method
						// returns false even though the resource exists.
						if (string.IsNullOrEmpty(patientuid) || string.IsNullOrEmpty(provideruid))
						{
							return false;
						}
						// The settle event replaces the path entirely. Example:
						// "ekosapi/Claim/Settle/P1/C1", with no patient or provider segment. Any
						// other claim becomes ".../Claims/P1/C1/{patientuid}/{provideruid}".
						if (to.Description == "SUPERBILLCLAIMSETTLED")
						{
							path = "ekosapi/Claim/Settle/" + partnerid + "/" + clientid;
						}
						else
						{
							path = path + "/" + patientuid + "/" + provideruid;
						}
						break;
					// Claim notes append the transmission's ForeignObjectUid as the reference.
					case CorepointRequest.EKOSObjectType.SUPERBILLCLAIMNOTE:
						if (string.IsNullOrEmpty(referenceid))
						{
							return false;
						}
						path = path + "/" + referenceid;
						break;
				}
			}
			else if (request.Method == CommonBase.HTTPMethod.DELETE)
			{
				// Deletes of any type also append ForeignObjectUid, the referenced record's uid.
				path = path + "/" + referenceid;
			}
			return isvalidurl;
		}
		/// <summary>
		/// Posts one request through Corepoint. It returns true only for HTTP 200 or 201, and
		/// reports every other outcome through errormessage and a false result. For a null request,
		/// and for non-fatal error replies, it also changes the transmission row's attempt count.
		/// </summary>
		private bool Send(ObjectContext objectContext, CorepointRequest request, out string errormessage)
		{
			TransmissionOutboundFactory factory = new TransmissionOutboundFactory(objectContext);
			TransmissionOutbound to = factory.FindUnique("TransmissionOutboundUid", this.transmissionOutboundUid);
			errormessage = null;
			// A missing endpoint throws instead of returning false, so the attempt count is left
			// untouched.
			if (string.IsNullOrWhiteSpace(this.integrationPartner.CorepointURL))
			{
				throw new Exception("Invalid CorepointURL");
			}
			// The outer call is always an HTTP POST to the Corepoint URL. The real EKOS method and
			// path travel inside the CorepointResource body.
			HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, this.integrationPartner.CorepointURL);
			if (request == null)
			{
				//Should stop processing, as there is nothing to do 
				to.NumberOfTransmissionAttempts = 9;
				// Saves through the shared object context with a 30 argument and the audit log
				// enabled. Any other pending changes in that context are saved too.
				objectContext.SaveChanges(saveAuditLog: true, 30);
				errormessage = "Corepoint request is null";
				return false;
			}
			// A URL failure returns false without touching the attempt count, unlike the
			// null-request and non-fatal reply cases.
			if (!CreateURL(objectContext, request, out var path))
			{
				errormessage = "Could not create Base Url";
				return false;
			}
			// Envelope fields: Body is the payload JSON (the JSON null literal for DELETE),
			// Resource the path from CreateURL, Method the EKOS verb name, and Environment TEST or
			// PROD from the partner's TestMode flag.
			CorepointResource corepointResource = new CorepointResource
			{
				Body = JsonConvert.SerializeObject(request.Obj),
				Resource = path,
				Method = request.Method.ToString(),
				Action = null,
				Async = "false",
				Service = "EKOS",
				Environment = this.integrationPartner.TestMode ? "TEST" : "PROD",
				Headers = null,
				QueryParams = null
			};
			string json = JsonConvert.SerializeObject(corepointResource);
			StringContent stringContent = new StringContent(json, Encoding.UTF8, "application/json");
			// Removes the charset parameter from the Content-Type header, so it goes out as plain
			// application/json.
			stringContent.Headers.ContentType.CharSet = null;
			httpRequestMessage.Content = stringContent;
			// Blocks on the async send with .Result. A transport failure surfaces as an
			// AggregateException and does not go through the status switch.
			HttpResponseMessage result = this.httpClient.SendAsync(httpRequestMessage).Result;
			// Only OK and Created count as published. Any other status, including other 2xx codes,
			// falls to the error branch.
			switch (result.StatusCode)
			{
				case HttpStatusCode.OK:
					return true;
				case HttpStatusCode.Created:
					return true;
				default:
					HttpContent content = result.Content;
					errormessage = "Response from corepoint - " + content.ReadAsStringAsync().Result;

					// A 500 status, or a reply body containing one of the two listed phrases,
					// counts as fatal. Any other failure, such as a 400 with a validation message,
					// is non-fatal.
					bool isFatalError = result.StatusCode == System.Net.HttpStatusCode.InternalServerError
					|| errormessage.Contains("Unable to connect to the remote server")
					|| errormessage.Contains("Service Not Recognized");
					// Only non-fatal replies set the attempt count to 9 and save it with an
					// EKOS/Outbound audit entry. Fatal ones leave the count as it was.
					if (!isFatalError)
					{
						to.NumberOfTransmissionAttempts = 9;
						objectContext.SaveChangesWithAudit("EKOS", "Outbound");
					}
							
					return false;
			}
		}
	}
}
