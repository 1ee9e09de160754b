/*
 * Gets a prescription coupon offer for a visit medication and stores it as a visit education form.
 * The public async entry points run GetRxDocuments on a thread-pool task; it first reads the
 * integration partner's settings, which point the repository at a test or production URL and set
 * portalBaseUrl, and only then exports the medication as XML, serializes that to JSON,
 * base64-encodes it and sends it. An OptimizeRx offer with a PDF URL is tried first: its PDF is
 * downloaded, saved as an education form and confirmed back to the service. Otherwise an LDM
 * program offer becomes the form. Only the OptimizeRx path returns bin, group and PCN values,
 * which the entry points copy onto the medication's FormularyXML.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml;
using AppService.Core.Models.RxCoupon;
using FrameworkBO.Util;
using FrameworkBO.WebServices.RestClients.RXCouponSvc;
using FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO;
using cyviRix.Framework.Xml;
using cyviRix.FrameworkBO.Services.RxCoupon.Interfaces;
using cyviRix.FrameworkBO.WebServices.RestClients.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Newtonsoft.Json;

namespace cyviRix.FrameworkBO.Services.RxCoupon
{
	public class RxCouponService : IRxCouponService
	{
		/// <summary>
		/// Every remote call goes through this repository; the parameterless constructor creates
		/// the concrete one.
		/// </summary>
		private readonly IRXCouponServiceRepository rXCouponServiceRepository;
		/// <summary>
		/// Set on each lookup by SetupRxCouponServiceRepository and used as the prefix of the PDF
		/// link stored in the form notes, so it is null until setup has run once.
		/// </summary>
		private string portalBaseUrl;
		private string baseUrl = "";
		private string environment = "";

		public RxCouponService()
		{
			rXCouponServiceRepository = new RXCouponServiceRepository();
		}

		public RxCouponService(IRXCouponServiceRepository rXCouponServiceRepository)
		{
			this.rXCouponServiceRepository = rXCouponServiceRepository;
		}

		/// <summary>
		/// FormularyXML is updated only when the response is available and bin, group and PCN were
		/// captured, which happens only after an OptimizeRx form is added and confirmed; an LDM
		/// result reports availability but leaves FormularyXML untouched.
		/// </summary>
		public async Task<RxCouponDownloadResponseDto> GetRxDocumentsAsync(ObjectContext objectContext, RelVisitMedication rvm, string loginName)
		{
			ResultDto result = await Task.Run(() => GetRxDocuments(objectContext, rvm, loginName));
			if (!result.RxCouponDownloadResponse.IsAvailable)
			{
				return result.RxCouponDownloadResponse;
			}
			if (!result.IsFormularyXmlDataPresent)
			{
				return result.RxCouponDownloadResponse;
			}
			rvm.FormularyXML.ORxBin = result.BinNumber;
			rvm.FormularyXML.ORxGroup = result.GroupNumber;
			rvm.FormularyXML.ORxPCN = result.Pcn;
			return result.RxCouponDownloadResponse;
		}

		/// <summary>
		/// An unknown uid returns an empty response without any lookup.
		/// </summary>
		public async Task<RxCouponDownloadResponseDto> GetRxDocumentsAsync(ObjectContext objectContext, Guid relVisitMedicationUid, string loginName)
		{
			RelVisitMedicationFactory factory = new RelVisitMedicationFactory(objectContext);
			RelVisitMedication rvm = factory.FindObject(relVisitMedicationUid);
			if (rvm == null)
			{
				return new RxCouponDownloadResponseDto();
			}
			ResultDto result = await Task.Run(() => GetRxDocuments(objectContext, rvm, loginName));
			if (!result.RxCouponDownloadResponse.IsAvailable)
			{
				return result.RxCouponDownloadResponse;
			}
			if (!result.IsFormularyXmlDataPresent)
			{
				return result.RxCouponDownloadResponse;
			}
			// The formulary values are written to a copy reloaded from the table instead of the
			// instance used during the lookup; if the row is gone by then, the caller gets an
			// empty response and loses the form uid.
			rvm = objectContext.ReloadObjectFromTable("RelVisitMedication", new object[] { relVisitMedicationUid }) as RelVisitMedication;
			if (rvm == null)
			{
				return new RxCouponDownloadResponseDto();
			}
			rvm.FormularyXML.ORxBin = result.BinNumber;
			rvm.FormularyXML.ORxGroup = result.GroupNumber;
			rvm.FormularyXML.ORxPCN = result.Pcn;
			return result.RxCouponDownloadResponse;
		}

		/// <summary>
		/// Serializes mode and transaction id to JSON, base64-encodes it as DataExport and returns
		/// the repository's success flag; GetRxDocuments calls it with mode "esend".
		/// </summary>
		public bool SendOptimizeRxConfirmation(string transId, string method)
		{
			cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO.OptimizeRxTransactionDTO transaction =
				new cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO.OptimizeRxTransactionDTO { mode = method, transactionID = transId };
			string json = new JavaScriptSerializer().Serialize(transaction);
			string encoded = Base64Tools.Base64Encode(json);
			RequestDTO request = new RequestDTO { DataExport = encoded };
			return rXCouponServiceRepository.OptimizeRxTransactionRequest(request);
		}

		/// <summary>
		/// Uses the same JSON-then-base64 encoding as the OptimizeRx confirmation, adding the
		/// program id.
		/// </summary>
		public bool SendLdmConfirmation(string transId, string type, string programId)
		{
			cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO.LdmTransactionDTO transaction =
				new cyviRix.FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO.LdmTransactionDTO { mode = type, transactionID = transId, programID = programId };
			string json = new JavaScriptSerializer().Serialize(transaction);
			string encoded = Base64Tools.Base64Encode(json);
			RequestDTO request = new RequestDTO { DataExport = encoded };
			return rXCouponServiceRepository.LDMTransactionRequest(request);
		}

		private ResultDto GetRxDocuments(ObjectContext objectContext, RelVisitMedication rvm, string loginName)
		{
			// The result starts with only the medication uid, so every early return reports the
			// coupon as unavailable.
			ResultDto result = new ResultDto { RxCouponDownloadResponse = { RelVisitMedicationUid = rvm.RelVisitMedicationUid } };
			if (!SetupRxCouponServiceRepository(objectContext))
			{
				return result;
			}
			RequestDTO request = new RequestDTO();
			OfferDTO offer = new OfferDTO();
			// A medication with no SIG, or a SIG with neither an RxNorm code nor an NDC, sends no
			// request, and the default empty offer goes through the checks below.
			if (rvm.MedicationSIG != null)
			{
				if (rvm.MedicationSIG.RXNORMCode != null || rvm.MedicationSIG.NDC != null)
				{
					offer = GetOfferViaCorepoint(rvm, request);
					if (offer == null)
					{
						return result;
					}
				}
			}
			// If the OptimizeRx form cannot be added, control falls through to the LDM check,
			// which can replace the result. A failed confirmation leaves IsAvailable false even
			// though the form was already created.
			if (offer.optimizeRX != null && !string.IsNullOrEmpty(offer.optimizeRX.PDFURL))
			{
				result = AddOfferToVisitEduForm(rvm, offer, loginName);
				if (result.IsFormularyXmlDataPresent)
				{
					bool confirmed = SendOptimizeRxConfirmation(offer.optimizeRX.TransactionID, "esend");
					result.RxCouponDownloadResponse.IsAvailable = confirmed;
					return result;
				}
			}
			if (offer.ldm != null && offer.ldm.Program != null && offer.ldm.Program.Count > 0)
			{
				result = AddLdmToEduForm(rvm, offer.ldm, loginName);
			}
			return result;
		}

		private OfferDTO GetOfferViaCorepoint(RelVisitMedication rvm, RequestDTO request)
		{
			// Only the first practice settings row is used as the location; with no rows the
			// method returns null, which GetRxDocuments treats as no offer.
			IEntityObjectList<PracticeSettings> practiceSettingsList = new PracticeSettingsFactory(rvm.Context).FindAllObjects();
			if (practiceSettingsList.Count == 0)
			{
				return null;
			}
			PracticeSettings practiceSettings = practiceSettingsList[0];
			InterfaceExport export = new InterfaceExport();
			XmlDocument xDoc = export.Export("RXCouponService", rvm);

			XmlElement locationElement = xDoc.CreateElement("location");
			locationElement.InnerText = practiceSettings.PracticeSettingsUid.ToString();
			// The location, insuranceEligibility and preference elements are appended, in that
			// order, under the first child of the exported document.
			xDoc.ChildNodes[0].AppendChild(locationElement);

			XmlElement eligibilityElement = CreateEligibilityElement(xDoc, rvm.Visit.Account);
			xDoc.ChildNodes[0].AppendChild(eligibilityElement);

			XmlElement preferenceElement = CreatePreferenceElement(xDoc);
			xDoc.ChildNodes[0].AppendChild(preferenceElement);

			// An empty JSON string sends nothing and yields null.
			string json = JsonConvert.SerializeXmlNode(xDoc);
			if (json != "")
			{
				string encoded = Base64Tools.Base64Encode(json);
				request.DataExport = encoded;
				return CreateCorepointRequest(request);
			}
			return null;
		}

		private ResultDto AddOfferToVisitEduForm(RelVisitMedication rvm, OfferDTO offer, string loginName)
		{
			ResultDto result = new ResultDto { RxCouponDownloadResponse = { RelVisitMedicationUid = rvm.RelVisitMedicationUid } };
			byte[] pdf = GetPdf(offer.optimizeRX.PDFURL);
			if (pdf == null || offer.optimizeRX.TransactionID == null)
			{
				return result;
			}
			// The file name is the text after the last slash, so ".../coupons/abc.pdf" gives
			// "abc.pdf" and the notes link becomes portalBaseUrl + "abc.pdf"; a URL with no slash
			// gives -1 + 1 = 0 and keeps the whole string.
			string fileName = offer.optimizeRX.PDFURL.Substring(offer.optimizeRX.PDFURL.LastIndexOf("/", StringComparison.Ordinal) + 1);
			string pdfUrl = portalBaseUrl + fileName;
			Guid? visitEduFormUid = AddOptimizeRxToEduForm(rvm, pdf, offer.optimizeRX.TransactionID, pdfUrl, loginName);
			if (!visitEduFormUid.HasValue)
			{
				return result;
			}
			result.BinNumber = offer.optimizeRX.BinNumber;
			result.GroupNumber = offer.optimizeRX.GroupNumber;
			result.Pcn = offer.optimizeRX.PCN;
			result.IsFormularyXmlDataPresent = true;
			result.RxCouponDownloadResponse.VisitEduFormUid = visitEduFormUid.Value;
			return result;
		}

		private Guid? AddOptimizeRxToEduForm(RelVisitMedication rvm, byte[] pdf, string transId, string pdfUrl, string loginName)
		{
			// The name doubles as the duplicate key: drug "DrugA" with transaction "123" gives
			// "DrugA- OptimizeRX Coupon 123", and an existing form with that name on the visit
			// makes this return null, which the caller treats as failure.
			string name;
			if (rvm.MedicationSIG != null)
			{
				name = rvm.MedicationSIG.DrugName + "- OptimizeRX Coupon " + transId;
			}
			else
			{
				name = "OptimizeRX Coupon " + transId;
			}
			FetchSpecification fetchSpec = new FetchSpecification(typeof(VisitEduForm));
			fetchSpec.Qualifier = Qualifier.Format("VisitUid = {0} AND Name={1}", new object[] { rvm.VisitUid, name });
			ICollection existing = rvm.Context.GetObjects(fetchSpec, false, (GetObjectsRules)2, -1);
			if (existing.Count > 0)
			{
				return null;
			}
			VisitEduForm eduForm = rvm.Visit.VisitItemCreate<VisitEduForm>(loginName, rvm.LastModifiedByUid);
			if (rvm.MedicationSIG != null)
			{
				eduForm.MedicationSIGUid = rvm.MedicationSIGUid;
			}
			eduForm.Data = pdf;
			eduForm.DataContentType = "pdf";
			eduForm.Name = name;
			eduForm.Notes = pdfUrl;
			return eduForm.VisitEduFormUid;
		}

		/// <summary>
		/// Duplicates are detected by visit and the first program's id; a match returns an
		/// unavailable result.
		/// </summary>
		private ResultDto AddLdmToEduForm(RelVisitMedication rvm, LDMOffer ldm, string loginName)
		{
			ResultDto result = new ResultDto { RxCouponDownloadResponse = { RelVisitMedicationUid = rvm.RelVisitMedicationUid } };
			FetchSpecification fetchSpec = new FetchSpecification(typeof(VisitEduForm));
			fetchSpec.Qualifier = Qualifier.Format("VisitUid = {0} AND LDM_ProgramId={1}", new object[] { rvm.VisitUid, ldm.Program[0].ProgramID });
			ICollection existing = rvm.Context.GetObjects(fetchSpec, false, (GetObjectsRules)2, -1);
			if (existing.Count > 0)
			{
				return result;
			}
			VisitEduForm eduForm = rvm.Visit.VisitItemCreate<VisitEduForm>(loginName, rvm.LastModifiedByUid);
			if (rvm.MedicationSIG != null)
			{
				eduForm.MedicationSIGUid = rvm.MedicationSIGUid;
			}
			// Only the first program's image is decoded from base64 into the form data. A second
			// program's image is stored raw in AddendumNotes, and any later programs are ignored.
			// The transaction and program ids are converted to integers, so they must be numeric
			// text.
			eduForm.Data = Convert.FromBase64String(ldm.Program[0].Image);
			eduForm.DataContentType = "pdf";
			eduForm.Name = ldm.Program[0].Description;
			eduForm.LDM_TransactionIdNull = Convert.ToInt32(ldm.TransactionID);
			eduForm.LDM_ProgramIdNull = Convert.ToInt32(ldm.Program[0].ProgramID);
			if (ldm.Program.Count > 1)
			{
				eduForm.AddendumNotes = ldm.Program[1].Image;
			}
			result.RxCouponDownloadResponse.VisitEduFormUid = eduForm.VisitEduFormUid;
			result.RxCouponDownloadResponse.IsAvailable = true;
			return result;
		}

		private OfferDTO CreateCorepointRequest(RequestDTO request)
		{
			return rXCouponServiceRepository.CorepointRequest(request);
		}

		private byte[] GetPdf(string url)
		{
			return rXCouponServiceRepository.GetPDFByteArray(url);
		}

		/// <summary>
		/// Without an active partner or its outbound XML, this returns false and no remote call is
		/// made. TestMode selects the test base URLs; otherwise the production ones are used. A
		/// missing attribute leaves that URL null.
		/// </summary>
		private bool SetupRxCouponServiceRepository(ObjectContext objectContext)
		{
			ListIntegrationPartner partner = new ListIntegrationPartnerFactory(objectContext).FindUnique(
				"IntegrationPartnerUid={0} AND Inactive != {1}", new object[] { SystemGuid.ListIntegrationPartnerRxCouponUid, "1" });
			if (partner == null || partner.AdditionalOutboundXML == null)
			{
				return false;
			}
			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(partner.AdditionalOutboundXML);
			if (partner.TestMode)
			{
				baseUrl = GetMessageOptionValue(xDoc, "corepointTestBaseUrl");
				environment = "TEST";
				portalBaseUrl = GetMessageOptionValue(xDoc, "portalTestBaseUrl");
			}
			else
			{
				baseUrl = GetMessageOptionValue(xDoc, "corepointProdBaseUrl");
				environment = "PROD";
				portalBaseUrl = GetMessageOptionValue(xDoc, "portalProdBaseUrl");
			}
			rXCouponServiceRepository.SetUrlAndEnvironment(baseUrl, environment);
			return true;
		}

		private static XmlElement CreatePreferenceElement(XmlDocument xDoc)
		{
			XmlElement preference = xDoc.CreateElement("preference");
			preference.InnerText = "P";
			return preference;
		}

		/// <summary>
		/// Yields "1" only when the account has an eligibility record whose coverage XML contains a
		/// coverage element reporting coverage; a null account, no record or no such element yields
		/// "0".
		/// </summary>
		private static XmlElement CreateEligibilityElement(XmlDocument xDoc, Account account)
		{
			bool hasCoverage = false;
			XmlElement eligibility = xDoc.CreateElement("insuranceEligibility");
			if (account != null && account.PatienteRxEligibilityUid != Guid.Empty)
			{
				PatienteRxEligibility rxEligibility = account.PatienteRxEligibility;
				XmlDocument coverageDoc = XmlUtil.SafeLoadXml(rxEligibility.CoverageXML, null, null);
				XmlElement coverageNode = coverageDoc.SelectSingleNode("//coverage") as XmlElement;
				if (coverageNode != null)
				{
					eRxRXBenefitsCoverage coverage = new eRxRXBenefitsCoverage(coverageNode);
					hasCoverage = coverage.HasCoverage;
				}
			}
			eligibility.InnerText = hasCoverage ? "1" : "0";
			return eligibility;
		}

		/// <summary>
		/// Options are read as attributes of the root. For a document, its first child is taken, so
		/// a leading declaration or comment has null Attributes and every lookup returns null.
		/// </summary>
		private static string GetMessageOptionValue(XmlNode xMapping, string optionName)
		{
			XmlNode node = xMapping;
			if (node.NodeType == XmlNodeType.Document)
			{
				node = node.FirstChild;
			}
			if (node.Attributes != null && node.Attributes[optionName] != null)
			{
				return node.Attributes[optionName].Value;
			}
			return null;
		}

		/// <summary>
		/// The constructor guarantees RxCouponDownloadResponse is never null. The nested object
		/// initializers in this class set properties on that existing instance and would throw
		/// without it.
		/// </summary>
		private class ResultDto
		{
			public bool IsFormularyXmlDataPresent { get; set; }

			public string BinNumber { get; set; }

			public string GroupNumber { get; set; }

			public string Pcn { get; set; }

			public RxCouponDownloadResponseDto RxCouponDownloadResponse { get; private set; }

			public ResultDto()
			{
				RxCouponDownloadResponse = new RxCouponDownloadResponseDto();
			}
		}
	}
}
