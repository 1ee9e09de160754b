/*
 * Builds patient telehealth messages from templates stored as product parameters and sends them,
 * along with appointment data, to outside services. Email goes through the injected notification
 * service. SMS, client registration and appointments go to a telehealth server as JSON POSTs, and
 * a GET polls that server for activity. ReplaceParameters fills the [[[...]]] tokens in each
 * template from the appointment, the practice settings and the TelehealthServerUrl parameter.
 * Server URLs come from FormatTelehealthUrl, and every call except registration sends an ApiKey
 * header that RefreshClientRegistration stores, so registration has to succeed first. HTTP
 * failures are thrown, caught, logged and reported, then returned as failure results or false.
 */
using AppService.Frameworks.Validation;
using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using static cyviRix.Framework.Util.Logging;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Xml;
using FrameworkBO.WebServices;
using cyviRix.FrameworkBO.Services.Notifications.Interfaces;
using cyviRix.FrameworkBO.Services.Notifications.Models;

namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// Holds only the injected notification service as mutable state. Every other value is read
    /// from product parameters or practice settings on each call, so changes to those parameters
    /// take effect without rebuilding the object.
    /// </summary>
    [JobDependencyInjection]
    public class DralerexTelehealthClientService : IDralerexTelehealthClientService
    {

        /// <summary>
        /// Matched against the Name attribute of a License/Asset element in IsTelehealthLicensed.
        /// </summary>
        protected const string _telehealthLicensingProductCode = "550027";
        /// <summary>
        /// Sent as the ProductReferenceId in every DTO and used as a fixed segment of each
        /// telehealth server URL.
        /// </summary>
        protected const string _productId = "DRALANO";
        protected const string _initialEmailTemplateProductParam = "TelehealthInitialEmailTemplate";
        protected const string _initialSMSTemplateProductParam = "TelehealthInitialSMSTemplate";
        protected const string _joinRoomEmailTemplateProductParam = "TelehealthJoinRoomEmailTemplate";
        protected const string _joinRoomSMSTemplateProductParam = "TelehealthJoinRoomSMSTemplate";
        /// <summary>
        /// Parameter name for the key that RefreshClientRegistration saves and
        /// AddTelehealthApiKeyToRequest reads, so the two methods always share this one name.
        /// </summary>
        protected const string _telehealthProductParameterApiKeyName = "TelehealthApiKey";

        /// <summary>
        /// These URL parts are instance fields rather than constants, so a derived class can change
        /// them before FormatTelehealthUrl combines them.
        /// </summary>
        protected string _urlStart = "api/v1";
        protected string _urlSMSController = "SMS";
        protected string _urlAccountController = "Client";
        protected string _urlEncounterController = "Encounter";
        protected string _urlActivityController = "Activity";

        /// <summary>
        /// Tokens are replaced with plain case-sensitive string replacement, so a template must
        /// spell them exactly, triple brackets included. Each occurrence is replaced, and a token
        /// that is absent is simply left alone.
        /// </summary>
        protected const string TEMPLATE_PATIENTNAME = "[[[PatientFirstName]]]";
        protected const string TEMPLATE_PROVIDER = "[[[Provider]]]";
        protected const string TEMPLATE_SERVICESITE = "[[[ServiceSite]]]";
        protected const string TEMPLATE_APPTSTART = "[[[AppointmentStart]]]";
        protected const string TEMPLATE_PRACTICENAME = "[[[PracticeName]]]";
        protected const string TEMPLATE_PRACTICEADDRESS = "[[[PracticeAddress]]]";
        protected const string TEMPLATE_PRACTICEPHONE = "[[[PracticePhone]]]";
        protected const string TEMPLATE_EXTERNALURL = "[[[ExternalUrl]]]";
        protected INotificationSendingService _notificationSendingService = null;
        /// <summary>
        /// The notification service is used only by SendEmail; the SMS and server calls build their
        /// own HttpClient.
        /// </summary>
        public DralerexTelehealthClientService(INotificationSendingService notificationSendingService)
        {
            _notificationSendingService = notificationSendingService;
        }

        /// <summary>
        /// Reads the SMS template and fills its tokens. The template must exist, because
        /// ReplaceParameters calls Replace on it and a null template throws.
        /// </summary>
        public string GenerateInitialSMSContent(ObjectContext oc, Appointment appt)
        {
            string retVal = GetInitialSMSTemplate(oc);

            retVal = ReplaceParameters(oc, retVal, appt);

            return retVal;
        }

        public string GenerateInitialEmailContent(ObjectContext oc, Appointment appt)
        {
            string retVal = GetInitialEmailTemplate(oc);

            retVal = ReplaceParameters(oc, retVal, appt);

            return retVal;
        }

        /// <summary>
        /// Fills each token from the appointment and practice settings. The appointment's
        /// Patient.Person, and the practice's MainAddress and MainPhone, must all be non-null or a
        /// NullReferenceException escapes. GetTelehealthServerUrl throws here when that parameter
        /// is missing, so content generation fails as well, not just the HTTP calls.
        /// </summary>
        public string ReplaceParameters(ObjectContext oc, string template, Appointment appt)
        {
            PracticeSettings ps = PracticeSettings.GetPracticeSettings(oc, true);

            string retVal = template;
            // Gives a month/day/year date with no leading zeros, then " at ", then a 12-hour time
            // with an AM/PM marker, such as "3/5/2024 at 2:07 PM" for a 2:07 PM start.
            string sStartTime = appt.StartDateTime.ToString("M/d/yyyy") + " at " + appt.StartDateTime.ToString("h:mm tt");
            // The server URL and the appointment's TelehealthExternalUrl are joined below with no
            // separator added, so the stored values must already fit together.
            var telehealthServerUrl = GetTelehealthServerUrl(oc);

            // HTML encode the url so it must be copy/pasted to work
            string sExtUrl = System.Web.HttpUtility.HtmlEncode(telehealthServerUrl + appt.TelehealthExternalUrl);

            retVal = retVal.Replace(TEMPLATE_PATIENTNAME, appt.Patient.Person.FirstName);
            retVal = retVal.Replace(TEMPLATE_PRACTICENAME, ps.Name);
            // Line breaks in the address become HTML breaks because the same text lands in HTML
            // email bodies. An SMS template that uses this token gets the literal tags too.
            retVal = retVal.Replace(TEMPLATE_PRACTICEADDRESS, ps.MainAddress.FullAddress.Replace("\r\n", "<br/>"));
            retVal = retVal.Replace(TEMPLATE_PRACTICEPHONE, ps.MainPhone.PhoneNumber);
            retVal = retVal.Replace(TEMPLATE_APPTSTART, sStartTime);
            retVal = retVal.Replace(TEMPLATE_EXTERNALURL, sExtUrl);

            if (appt.Provider != null
                && !string.IsNullOrEmpty(appt.Provider.Person.FullNameFormal))
            {
                retVal = retVal.Replace(TEMPLATE_PROVIDER, appt.Provider.Person.FullNameFormal);
            }
            else
            {
                // The phrase with its leading " with " is removed before the bare token. For
                // example, "Your visit with [[[Provider]]] is confirmed" becomes "Your visit is
                // confirmed" rather than "Your visit with  is confirmed". Any remaining occurrence
                // is then blanked.
                retVal = retVal.Replace(" with [[[Provider]]]", "");
                retVal = retVal.Replace(TEMPLATE_PROVIDER, "");
            }

            return retVal;
        }

        public string GenerateJoinRoomEmailContent(ObjectContext oc, Appointment appt)
        {
            string retVal = GetJoinRoomEmailTemplate(oc);

            retVal = ReplaceParameters(oc, retVal, appt);

            return retVal;
        }

        public string GenerateJoinRoomSMSContent(ObjectContext oc, Appointment appt)
        {
            string retVal = GetJoinRoomSMSTemplate(oc);

            retVal = ReplaceParameters(oc, retVal, appt);

            return retVal;
        }

        /// <summary>
        /// Builds the subject from fixed text plus the provider's formal name, or the practice name
        /// when there is no provider or the name is empty. For example, with no provider and a
        /// practice named "Lakeside Clinic", the subject is "Your appointment with Lakeside
        /// Clinic".
        /// </summary>
        public string GenerateInitialEmailSubject(ObjectContext oc, Appointment appt)
        {
            string retVal = @"Your appointment with ";
            string emailTemplate = GetInitialEmailTemplate(oc);

            if (appt.Provider != null
                && !string.IsNullOrEmpty(appt.Provider.Person.FullNameFormal))
            {
                retVal += appt.Provider.Person.FullNameFormal;
            }
            else
            {
                PracticeSettings ps = PracticeSettings.GetPracticeSettings(oc, true);
                retVal += ps.Name;
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same fallback rule as GenerateInitialEmailSubject, differing only in the
        /// opening text.
        /// </summary>
        public string GenerateJoinRoomEmailSubject(ObjectContext oc, Appointment appt)
        {
            string retVal = @"Join your video appointment with ";
            string emailTemplate = GetInitialEmailTemplate(oc);

            if (appt.Provider != null
                && !string.IsNullOrEmpty(appt.Provider.Person.FullNameFormal))
            {
                retVal += appt.Provider.Person.FullNameFormal;
            }
            else
            {
                PracticeSettings ps = PracticeSettings.GetPracticeSettings(oc, true);
                retVal += ps.Name;
            }

            return retVal;
        }
        /// <summary>
        /// These four getters read a template by parameter name each time they are called. Nothing
        /// is cached, so an edited template is used on the next message.
        /// </summary>
        public string GetInitialEmailTemplate(ObjectContext oc)
        {
            return ListProductParameter.GetParameterValue<string>(oc, _initialEmailTemplateProductParam);
        }

        public string GetInitialSMSTemplate(ObjectContext oc)
        {
            return ListProductParameter.GetParameterValue<string>(oc, _initialSMSTemplateProductParam);
        }
        public string GetJoinRoomEmailTemplate(ObjectContext oc)
        {
            return ListProductParameter.GetParameterValue<string>(oc, _joinRoomEmailTemplateProductParam);
        }

        public string GetJoinRoomSMSTemplate(ObjectContext oc)
        {
            return ListProductParameter.GetParameterValue<string>(oc, _joinRoomSMSTemplateProductParam);
        }

        /// <summary>
        /// Loads the appointment live and builds the body before the subject. There is no try
        /// block, so errors from template filling or the server URL lookup propagate to the caller
        /// instead of coming back as a failure result.
        /// </summary>
        public CommandResult<NotificationStatus> SendInitialEmail(ObjectContext objectContext, Guid apptUid)
        {
            Appointment appt = objectContext.GetObjectFromTable<Appointment>(apptUid, Neo.Core.ObjectContext.LoadRules.Live);
            string sBody = GenerateInitialEmailContent(objectContext, appt);
            string stSubject = GenerateInitialEmailSubject(objectContext, appt);
            return SendEmail(objectContext, appt.PatientUid, stSubject, sBody);
        }

        /// <summary>
        /// Returns a failure without calling the server when no qualifying Text Cell phone exists.
        /// Otherwise SendSMS reports its own failures as results.
        /// </summary>
        public CommandResult SendInitialSMS(ObjectContext objectContext, Guid apptUid)
        {
            Appointment appt = objectContext.GetObjectFromTable<Appointment>(apptUid, Neo.Core.ObjectContext.LoadRules.Live);
            string sBody = GenerateInitialSMSContent(objectContext, appt);
            string sToPhone = GetPatientToPhoneNumber(appt.Patient);
            if (string.IsNullOrEmpty(sToPhone))
            {
                return CommandResult.Failure("No valid patient phone number located with phone type of Text Cell.");
            }
            else
            {
                return SendSMS(objectContext, sToPhone, sBody);
            }
        }

        public string GetPatientToPhoneNumber(Patient patient)
        {
            string retVal = null;

            // The phones are tried in order Phone1 to Phone4, and the first one that is a complete
            // Text Cell number in 10 digit form (or 11 digits starting with 1) wins. When none of
            // them qualifies, the result is null, and the SMS senders turn that into a failure result.
            retVal = FormatTwilioPhoneNumber(patient.Person.Phone1);

            if (string.IsNullOrEmpty(retVal))
            {
                retVal = FormatTwilioPhoneNumber(patient.Person.Phone2);
            }
            if (string.IsNullOrEmpty(retVal))
            {
                retVal = FormatTwilioPhoneNumber(patient.Person.Phone3);
            }
            if (string.IsNullOrEmpty(retVal))
            {
                retVal = FormatTwilioPhoneNumber(patient.Person.Phone4);
            }

            return retVal;
        }

        /// <summary>
        /// Note that Twilio requires a properly formatted phone number.
        /// Only complete phones of type Text Cell are used.
        /// </summary>
        public string FormatTwilioPhoneNumber(Phone phoneNumber)
        {
            // The three checks return null for a missing phone, a phone of any type other than
            // Text Cell, and an incomplete phone. GetPatientToPhoneNumber then moves on to the
            // next slot.
            if (phoneNumber == null)
            {
                return null;
            }

            if (phoneNumber.PhoneTypeUid != SystemGuid.PhoneType_TextCell)
            {
                return null;
            }

            if (!phoneNumber.IsComplete)
            {
                return null;
            }

            // Hands the raw number text to the string overload, which does the digit normalising.
            return FormatTwilioPhoneNumber(phoneNumber.PhoneNumber);
        }

        /// <summary>
        /// Note that Twilio requires a properly formatted phone number.
        /// A 10 digit number gets a leading country code of 1 and a leading plus; an 11 digit
        /// number that already starts with the country code 1 gets only the plus.
        /// Any other number of digits gives null.
        /// </summary>
        public string FormatTwilioPhoneNumber(string phoneNumber)
        {
            // remove any non-number chars
            string sRetVal = null;

            // A null or empty input, or one with no digits at all, falls through and returns null.
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                // Keeps digits only. "(555) 123-4567" becomes "5551234567", ten digits, and the
                // steps below turn it into "+15551234567". "1-555-123-4567" gives "15551234567",
                // eleven digits starting with 1, and only gains the plus. "555-1234" has seven
                // digits and gives null.
                string sTemp = new string(phoneNumber.Where(Char.IsDigit).ToArray());

                if (!string.IsNullOrEmpty(sTemp))
                {
                    // add leading country code if not already there
                    if (sTemp.Length == 10 || (sTemp.Length == 11 && sTemp.StartsWith("1")))
                    {
                        if (!sTemp.StartsWith("1"))
                        {
                            sTemp = "1" + sTemp;
                        }

                        // Twilio requires a leading plus
                        sRetVal = "+" + sTemp;
                    }
                }
            }


            return sRetVal;
        }

        /// <summary>
        /// Mirrors SendInitialEmail with the join-room template and subject. Loading or template
        /// errors again propagate rather than becoming a failure result.
        /// </summary>
        public CommandResult<NotificationStatus> SendJoinRoomEmail(ObjectContext objectContext, Guid apptUid)
        {
            Appointment appt = objectContext.GetObjectFromTable<Appointment>(apptUid, Neo.Core.ObjectContext.LoadRules.Live);
            string sBody = GenerateJoinRoomEmailContent(objectContext, appt);
            string stSubject = GenerateJoinRoomEmailSubject(objectContext, appt);
            return SendEmail(objectContext, appt.PatientUid, stSubject, sBody);
        }

        /// <summary>
        /// Same flow as SendInitialSMS with the join-room template; only the failure text differs.
        /// </summary>
        public CommandResult SendJoinRoomSMS(ObjectContext objectContext, Guid apptUid)
        {
            Appointment appt = objectContext.GetObjectFromTable<Appointment>(apptUid, Neo.Core.ObjectContext.LoadRules.Live);
            string sBody = GenerateJoinRoomSMSContent(objectContext, appt);
            string sToPhone = GetPatientToPhoneNumber(appt.Patient);
            if (string.IsNullOrEmpty(sToPhone))
            {
                return CommandResult.Failure("No valid patient phone number located with phone type = 'Text Cell'.");
            }
            else
            {
                return SendSMS(objectContext, sToPhone, sBody);
            }
        }

        /// <summary>
        /// Targets the patient by uid in the PatientMessage send group, with email permitted and
        /// SMS not, and HTML content. A successful response is returned as is. A failed one is
        /// replaced by a new failure carrying only its first error.
        /// </summary>
        public CommandResult<NotificationStatus> SendEmail(ObjectContext objectContext, Guid patientUid, string subject, string content)
        {
            NotificationRequest requestedNotification = new NotificationRequest
            {
                Details =
                    {
                        NotificationRecipientIdentifier = new PrmEntityIdentifier(patientUid, PrmEntityIdentifierType.PatientUid),
                        SendingPrmUserUid = Guid.Empty,
                        DocumentGenerationDetails = null,
                        SendGroup = NotificationSendGroup.PatientMessage
                    },
                Permissions =
                    {
                        SendEmailIfConfigured = true,
                        SendSmsIfConfigiured = false
                    },
                Content =
                    {
                        HtmlContent = content,
                        Subject = subject
                    }
            };

            var notifyResponse = _notificationSendingService.SendNotification(requestedNotification);

            if (notifyResponse.IsSuccess)
            {
                return notifyResponse;
            }

            return CommandResult.Failure<NotificationStatus>(notifyResponse.GetFirstError());
        }

        /// <summary>
        /// Reads the customer license XML from the registration info. The result is true only when
        /// an Asset element named by _telehealthLicensingProductCode has a Count attribute above
        /// zero. A missing element or attribute counts as 0, giving false, and license text that is
        /// not valid XML makes LoadXml throw, which is not caught here.
        /// </summary>
        public bool IsTelehealthLicensed(ObjectContext oc)
        {
            bool bRetVal = false;
            string licenseData = string.Empty;

            // using 4.X "easy" telehealth licensing call
            licenseData = RegistrationSvc.GetRegistrationInfo(oc).CustomerLicense;

            XmlDocument licenseDoc = new XmlDocument();
            licenseDoc.LoadXml(licenseData);

            // The leading "//" searches the whole document, so a License element at any depth
            // matches. Only the first matching Asset is examined.
            XmlElement elemTH = (XmlElement)licenseDoc.SelectSingleNode("//License/Asset[@Name=\"" + _telehealthLicensingProductCode + "\"]");
            if (elemTH != null)
            {
                int nTHCount = XmlUtil.GetAttributeValue<int>(elemTH, "Count", 0);
                if (nTHCount > 0)
                {
                    bRetVal = true;
                }
            }

            return bRetVal;
        }


        /// <summary>
        /// Produces server URL, "api/v1", product id, client id, controller and verb joined by "/".
        /// For example, controller "SMS" and verb "send" give
        /// "{server}/api/v1/DRALANO/{clientId}/SMS/send". It throws, through
        /// GetTelehealthServerUrl, when the server URL parameter is missing.
        /// </summary>
        public string FormatTelehealthUrl(ObjectContext oc, string controller, string verb)
        {
            var telehealthServerUrl = GetTelehealthServerUrl(oc);
            string _clientApiKey = GetSalesforceClientId(oc);
            return telehealthServerUrl + "/" + _urlStart + "/" + _productId + "/" + _clientApiKey + "/" + controller + "/" + verb;
        }

        // When sending an SMS through fedsms. This uses the Twilio API format.
        public CommandResult SendSMS(ObjectContext objectContext, string toPhoneNumber, string content)
        {
            // Declared outside the try block so the catch can put it in the error message. It
            // stays empty if the failure happens before the URL is built.
            string url = "";
            try
            {
                WebRequestHandler handler = new WebRequestHandler();
                // The callback accepts the server certificate only when the framework reports no
                // SSL policy errors.
                handler.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, errors) => (errors == System.Net.Security.SslPolicyErrors.None);

                HttpClient httpClient = new HttpClient(handler);

                SMSMessageDto message = new SMSMessageDto
                {
                    ProductReferenceId = _productId,
                    SalesforceClientId = GetSalesforceClientId(objectContext),
                    ToPhoneNumber = toPhoneNumber,
                    Body = content
                };

                // POST method (See swagger for api definitions)
                url = FormatTelehealthUrl(objectContext, _urlSMSController, "send");
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                // With the default throwIfMissing this throws when no key is stored. The catch
                // below turns that into a failure result, so the server is never contacted without
                // a key.
                AddTelehealthApiKeyToRequest(objectContext, request);
                string json = JsonConvert.SerializeObject(message);
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // asynchronous call
                HttpResponseMessage response = httpClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    return CommandResult.Success();
                }
                else
                {
                    string sError = null;

                    sError = "Result code: " + response.StatusCode.ToString();
                    if (response.Content != null)
                    {
                        sError += System.Environment.NewLine + response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        sError += System.Environment.NewLine + "Reason: " + response.ReasonPhrase;
                    }

                    // Non-success statuses are thrown on purpose so they share the catch path
                    // below with transport and setup errors. Every failure is therefore logged,
                    // reported and returned the same way.
                    throw new System.Exception(sError);
                }
            }
            catch (System.Exception ex)
            {
                string errorMessage = FormatErrorMessage("Failed to send SMS message", url, ex);
                MyLogger.Error(errorMessage, ex);

                // Log error
                AddToErrorReport(objectContext, errorMessage, ex, new StackTrace(true));
                // Returns the formatted message, which includes the URL, rather than rethrowing,
                // so callers only ever see a CommandResult from the HTTP stage.
                return CommandResult.Failure(errorMessage);
            }

        }

        // Registers the FedDX client with the telehealth server using the parameters passed in from FedDX.
        // The api key for all subsequent web transactions will also be part of the response payload.        
        public bool RefreshClientRegistration(ObjectContext objectContext)
        {
            string url = "";
            try
            {
                WebRequestHandler handler = new WebRequestHandler();
                handler.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, errors) => (errors == System.Net.Security.SslPolicyErrors.None);

                HttpClient httpClient = new HttpClient(handler);

                ClientDto client = GetClientDto(objectContext);

                // POST method (See swagger for api definitions)
                url = FormatTelehealthUrl(objectContext, _urlAccountController, "add");
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                string json = JsonConvert.SerializeObject(client);
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // asynchronous call
                HttpResponseMessage response = httpClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    string content = response.Content.ReadAsStringAsync().Result;
                    if (!string.IsNullOrEmpty(content))
                    {
                        // assuming success and the content that comes back is a new and valid api key
                        SaveTelehealthApiKey(objectContext, content);
                        return true;
                    }
                }

                // Reached both for non-success statuses and for a success status with an empty
                // body. Both are thrown as errors, so the method returns false and the stored key
                // is left unchanged.
                string sError = null;

                sError = "Result code: " + response.StatusCode.ToString();
                if (response.Content != null)
                {
                    sError += System.Environment.NewLine + response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    sError += System.Environment.NewLine + "Reason: " + response.ReasonPhrase;
                }

                throw new System.Exception(sError);
            }
            catch (System.Exception ex)
            {
                string errorMessage = FormatErrorMessage("Failed to send Client Registration message", url, ex);
                MyLogger.Error(errorMessage, ex);

                // Log error
                AddToErrorReport(objectContext, errorMessage, ex, new StackTrace(true));
            }
            // Every failure path ends here after logging and the error report; callers get no
            // detail beyond false.
            return false;
        }

        /// <summary>
        /// Overwrites the stored key. GetTelehealthApiKey and AddTelehealthApiKeyToRequest read it
        /// on the next request.
        /// </summary>
        public void SaveTelehealthApiKey(ObjectContext oc, string apiKey)
        {
            ListProductParameter.SetParameterValue<string>(oc, _telehealthProductParameterApiKeyName, apiKey, true);
        }

        public string GetTelehealthApiKey(ObjectContext oc)
        {
            return ListProductParameter.GetParameterValue<string>(oc, _telehealthProductParameterApiKeyName);
        }

        // Transmits an appointment to the telehealth server as an encounter.
        // This is called as appts are booked, moved and cancelled.
        public CommandResult<string> SendTelehealthAppointment(ObjectContext objectContext, Guid AppointmentUid)
        {
            string content = string.Empty;
            string url = "";
            try
            {
                WebRequestHandler handler = new WebRequestHandler();
                handler.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, errors) => (errors == System.Net.Security.SslPolicyErrors.None);

                HttpClient httpClient = new HttpClient(handler);

                ClientDto client = GetClientDto(objectContext);
                Appointment appt = new AppointmentFactory(objectContext).FindObject(AppointmentUid);
                EncounterDto encounterDto = GetEncounterDto(appt, client);

                // POST method (See swagger for api definitions)
                url = FormatTelehealthUrl(objectContext, _urlEncounterController, "add");
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                AddTelehealthApiKeyToRequest(objectContext, request);

                // Convert the encounter dto to json and put it in the post body.
                string json = JsonConvert.SerializeObject(encounterDto);
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // asynchronous call
                HttpResponseMessage response = httpClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    content = response.Content.ReadAsStringAsync().Result;
                }
                else
                {

                    string sError = null;

                    sError = "Result code: " + response.StatusCode.ToString();
                    if (response.Content != null)
                    {
                        sError += System.Environment.NewLine + response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        sError += System.Environment.NewLine + "Reason: " + response.ReasonPhrase;
                    }

                    throw new System.Exception(sError);
                }
            }
            catch (System.Exception ex)
            {
                string errorMessage = FormatErrorMessage("Failed to send AppointmentUid = " + AppointmentUid.ToString(), url, ex);
                MyLogger.Error(errorMessage, ex);

                // Log error
                AddToErrorReport(objectContext, errorMessage, ex, new StackTrace(true));
                return CommandResult.Failure<string>(errorMessage);
            }

            // Reached only after a success status. The content may be empty when the server sends
            // no body.
            return CommandResult.Success<string>(content);
        }


        // Gets the activity log from the telehealth server. 
        // The lastAnchor parameter is passed to tell the web server what messages to send back.
        public CommandResult<ActivityDto> PollForActivityUpdates(ObjectContext objectContext, long lastAnchor)
        {
            ActivityDto dtoObject = null;
            string url = "";
            try
            {
                WebRequestHandler handler = new WebRequestHandler();
                handler.ServerCertificateValidationCallback +=
                    (sender, certificate, chain, errors) => (errors == System.Net.Security.SslPolicyErrors.None);

                HttpClient httpClient = new HttpClient(handler);

                ClientDto client = GetClientDto(objectContext);

                // GET method (See swagger for api definitions)
                url = FormatTelehealthUrl(objectContext, _urlActivityController, "activities") + string.Format("/{0}", lastAnchor);
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // Asks for false instead of an exception, so a missing key gives a plain failure
                // with no log entry or error report.
                bool bResult = AddTelehealthApiKeyToRequest(objectContext, request, false);
                if (!bResult)
                {
                    return CommandResult.Failure<ActivityDto>("Telehealth ApiKey not found. Client may not be registered with Telehealth Server");
                }


                // asynchronous call
                HttpResponseMessage response = httpClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    string strContent = response.Content.ReadAsStringAsync().Result;
                    dtoObject = JsonConvert.DeserializeObject<ActivityDto>(strContent);
                }
                else
                {
                    // A 401 returns the bare text "Unauthorized" without logging or reporting, so
                    // callers can tell an authorization failure apart from other errors by that
                    // message.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return CommandResult.Failure<ActivityDto>("Unauthorized");
                    }

                    var sError = "Result code: " + response.StatusCode.ToString();
                    if (response.Content != null)
                    {
                        sError += System.Environment.NewLine + response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        sError += System.Environment.NewLine + "Reason: " + response.ReasonPhrase;
                    }

                    throw new System.Exception(sError);
                }
            }
            catch (System.Exception ex)
            {
                string errorMessage = FormatErrorMessage("Failed to retrieve activity list from Telehealth Server", url, ex);
                MyLogger.Error(errorMessage, ex);

                // Log error
                AddToErrorReport(objectContext, errorMessage, ex, new StackTrace(true));
                // Unlike the other senders, this failure carries the full exception text rather
                // than the formatted message with the URL.
                return CommandResult.Failure<ActivityDto>(ex.ToString());
            }
            // On success the body is deserialized into ActivityDto. A body Json.NET reads as no
            // object leaves the value null inside a success result.
            return CommandResult.Success<ActivityDto>(dtoObject);
        }

        /// <summary>
        /// Adds the stored key as an "ApiKey" header and returns true. When no key is stored, it
        /// throws or returns false depending on throwIfMissing.
        /// </summary>
        public bool AddTelehealthApiKeyToRequest(ObjectContext objectContext, HttpRequestMessage request, bool throwIfMissing = true)
        {

            // get the api key from the local parameter
            string _apiKey = GetTelehealthApiKey(objectContext);
            if (string.IsNullOrEmpty(_apiKey))
            {
                if (throwIfMissing)
                {
                    throw new System.Exception("Missing Telehealth ApiKey. Client may not be properly registered");
                }
                else
                {
                    return false;
                }
            }

            request.Headers.Add("ApiKey", _apiKey);
            return true;

        }

        /// <summary>
        /// Builds the local message, then "URL: " and the URL, then "ERROR: " and the exception
        /// message when there is one, then the exception's full ToString text, each on its own
        /// line. The exception must not be null.
        /// </summary>
        public string FormatErrorMessage(string localMessage, string url, System.Exception ex)
        {
            // format the exception so it's informative yet concise
            string result = localMessage + System.Environment.NewLine +
                "URL: " + url;

            if (!String.IsNullOrEmpty(ex.Message))
            {
                result += Environment.NewLine + "ERROR: " + ex.Message;
            }

            result += Environment.NewLine + ex.ToString();

            return result;
        }

        /// <summary>
        /// Opens a database context from the object context's server and database names and records
        /// the exception with the supplied stack trace under a fixed caption. The call sites pass a
        /// StackTrace captured in their catch block with file information requested.
        /// </summary>
        public void AddToErrorReport(ObjectContext oc, string message, System.Exception ex, StackTrace stackTrace)
        {

            DBContext context = new DBContext(oc.DbDataStore.DatabaseServer, oc.DbDataStore.Database);

            ErrorReport.ReportException(
                context,
                ex,
                stackTrace,
                "Teleheath server communication exception",
                null,
                    ""
                );

        }

        /// <summary>
        /// Throws for a null context, and also when the TelehealthServerUrl parameter is missing or
        /// empty. Every URL built in this class therefore depends on that parameter being set.
        /// </summary>
        public string GetTelehealthServerUrl(ObjectContext objectContext)
        {
            if (objectContext == null)
            {
                throw new System.Exception("GetTelehealthServerUrl called with null object context.");
            }
            var _lppFactory = new ListProductParameterFactory(objectContext);
            ListProductParameter retval = _lppFactory.FindFirst("ParameterName = {0}", new object[] { "TelehealthServerUrl" });
            if(retval == null || string.IsNullOrEmpty(retval.StringValue))
            {
                throw new System.Exception("TelehealthServerUrl missing from ListProductParameter.");
            }
            return retval.StringValue;
        }


        // Helper To translate from the Appointment object to an EncounterDto
        public EncounterDto GetEncounterDto(Appointment appt, ClientDto clientDto)
        {

            // Create Partcipant data object
            ParticipantDto participant = new ParticipantDto
            {
                ParticipantReferenceId = appt.PatientUid.ToString(),
                FirstName = appt.Patient.Person.FirstName,
                LastName = appt.Patient.Person.LastName,
                DOB = (DateTime)appt.Patient.Person.Birthdate,
                ZipCode = appt.Patient.Person.Address1.Zip,
                SalesforceClientId = clientDto.SalesforceClientId,
                ProductReferenceId = _productId
            };


            // The appointment uid serves as the encounter reference. Sending the same appointment
            // again after it is moved or cancelled therefore uses the same reference id.
            EncounterDto dtoObject = new EncounterDto
            {
                EncounterReferenceId = appt.AppointmentUid.ToString(),
                EncounterStart = appt.StartDateTime,
                SalesforceClientId = clientDto.SalesforceClientId,
                ProductReferenceId = _productId,
                Participant = participant
            };


            return dtoObject;


        }

        /// <summary>
        /// Gets the SalesForce ClientId for Telehealth transmissions.
        /// It is the registration customer number stored as a product parameter,
        /// or "Unknown" when that parameter is missing.
        /// </summary>
        /// <param name="objectContext"></param>
        /// <returns></returns>
        public string GetSalesforceClientId(ObjectContext objectContext)
        {
            // Starts with the fallback so a missing parameter still yields a usable URL segment. A
            // parameter that exists returns its StringValue as stored.
            string _clientApiKey = "Unknown";
            var _lppFactory = new ListProductParameterFactory(objectContext);
            ListProductParameter customerNumber = _lppFactory.FindFirst("ParameterName = 'RegistrationCustomerNumber'", new object[] { });
            if (customerNumber != null)
            {
                _clientApiKey = customerNumber.StringValue;
            }
            return _clientApiKey;
        }


        // Helper to create and external system registration dto object.
        public ClientDto GetClientDto(ObjectContext objectContext)
        {
            // Throws for a null context before any practice settings are read.
            if (objectContext == null)
            {
                throw new System.Exception("GetCustomerNumber called with null object context.");
            }

            // MainPhone must be non-null here, while a missing MainAddress only leaves
            // AddressState null because of the null-conditional access.
            var ps = PracticeSettings.GetPracticeSettings(objectContext, true);

            var retval = new ClientDto
            {
                CustomerName = ps.Name,
                SalesforceClientId = GetSalesforceClientId(objectContext),
                ProductReferenceId = _productId,
                MainPhone = ps.MainPhone.PhoneNumber,
                AddressState = ps.MainAddress?.State
            };

            return retval;
        }
    }

}
