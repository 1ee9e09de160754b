/*
 * Validates email addresses, direct addresses and URLs, and decides whether a patient can be sent
 * portal messages or internet emails. CanSendPrmMessageToPatientPortal loads practice settings and
 * product parameters once and passes them to three configuration validators. It then runs a
 * per-patient validator. Each validator appends a formatted section to a StringBuilder, and the
 * collected text becomes the returned explanation. CanSendInternetEmail reads practice settings,
 * then provider settings, resolves the new-patient and then the new-portal welcome templates, and
 * asks CanSendEmail whether either one may be sent. Template and on/off lookups match
 * PatientInternetEmails entries by name or by formatting template uid.
 */
using System;
using System.Linq;
using System.Text;
using AppService.Frameworks.Validation;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util.Email
{
    /// <summary>
    /// Abstract base whose protected helpers, constants and nested message classes are meant for
    /// derived classes. Each instance holds its own email validator.
    /// </summary>
    public abstract class EmailUtility
    {
        /// <summary>
        /// Patient Email Name Attributes - Keeping Names Same As Online Account History 
        /// </summary>
        protected const string PatientEmailNameAttribute_ENABLE_PATIENT_EMAIL = "ENABLE_PATIENT_EMAIL";
        /// <summary>
        /// These strings are compared exactly against PatientInternetEmails entry names by
        /// IsAttributeEnabled, RetrieveTemplateUidOverrideFromPatientInternetEmails and
        /// GetAttributeName, so a change in spelling or case stops the match.
        /// </summary>
        protected const string PatientEmailNameAttribute_SEND_EMAILS_TO_PATIENTS_WITHOUT_PROVIDER = "SEND_EMAILS_TO_PATIENTS_WITHOUT_PROVIDER";
        protected const string PatientEmailNameAttribute_NEW_PATIENT_WELCOME_EMAIL = "NEW_PATIENT_WELCOME_EMAIL";
        protected const string PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL = "NEW_PORTAL_WELCOME_EMAIL";
        protected const string PatientEmailNameAttribute_PORTAL_NOTIFICATION_EMAIL = "PORTAL_NOTIFICATION_EMAIL";
        protected const string PatientEmailNameAttribute_PORTAL_ACCOUNT_CHANGED = "PORTAL_ACCOUNT_CHANGED";
        protected const string PatientEmailNameAttribute_NEW_MESSAGE_SENT_TO_PORTAL_EMAIL = "NEW_MESSAGE_SENT_TO_PORTAL_EMAIL";

        /// <summary>
        /// Created once per instance in the constructor. Every email syntax check in this class
        /// goes through IsValidEmailSyntaxOrNullOrEmpty, which is the only reader of this field.
        /// </summary>
        private readonly Framework.Util.EmailAddressValidator _emailAddressValidator;

        protected EmailUtility()
        {
            _emailAddressValidator = new Framework.Util.EmailAddressValidator();
        }

        /// <summary>
        /// Return true if string is missing or validate successfull
        /// </summary>
        public bool IsValidEmailSyntaxOrNullOrEmpty(string emailAddress)
        {
            // A missing value counts as valid, so "" and null return true without calling the
            // validator. Callers that need the address to be present use IsValidEmail instead.
            return (string.IsNullOrEmpty(emailAddress) || _emailAddressValidator.IsValid(emailAddress));
        }
        /// <summary>
        /// Return false if string is missing or does not validate
        /// </summary>
        public bool IsValidEmail(string emailAddress)
        {
            // Adds the presence requirement. For "" the first operand is false and the validator
            // is never reached. For a non-empty value the result is whatever the validator says.
            return (!string.IsNullOrEmpty(emailAddress) && IsValidEmailSyntaxOrNullOrEmpty(emailAddress));
        }

        /// <summary>
        /// Check URL syntax
        /// </summary>
        /// <param name="urlAddress"></param>
        /// <returns>True if valid url</returns>
        public bool IsValidURLSyntax(string urlAddress)
        {
            /* Empty does not fail (check before calling if it is required field) */
            if (string.IsNullOrEmpty(urlAddress))
                return true;

            bool bRC = URLSyntaxValidationIncludeSchemes(urlAddress);
            if (!bRC)
                bRC = URLSyntaxValidationNoSchemes(urlAddress);

            return bRC;
        }
        /// <summary>
        /// Requires a lowercase http or https scheme followed by "://", then a host that starts and
        /// ends with a letter or digit, and then optional path characters from the fixed set in the
        /// last group.
        /// </summary>
        protected const string MatchUrlPattern02 = @"^(https?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\=\,\'\/\\\+&amp;%\$#_]*)?$";
        /// <summary>
        /// Same as MatchUrlPattern02 but without the scheme prefix, so the text must begin directly
        /// with the host.
        /// </summary>
        protected const string MatchUrlPattern02NoScheme = @"^[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\=\,\'\/\\\+&amp;%\$#_]*)?$";

        /// <summary>
        /// Direct address must be present, at most 255 characters and have email syntax
        /// </summary>
        public bool ValidateDirectAddressSyntax(string directAddress)
        {
            // The length limit is checked before any syntax work. A 256-character address is
            // rejected without calling the validator.
            if (string.IsNullOrEmpty(directAddress) || directAddress.Length > 255)
                return false;

            // Empty input was already rejected above, so the null-or-empty allowance never applies
            // here and this is purely a syntax check.
            bool bRC = IsValidEmailSyntaxOrNullOrEmpty(directAddress);
            return bRC;
        }

        /// <summary>
        /// Return the first valid email address of the person (Email1, then Email2)
        /// </summary>
        public CommandResult<string> GetValidEmail(Person person)
        {
            // Fails only when the person is null or both addresses are null. If one address is
            // null and the other is set, processing continues.
            if (person is null || (person.Email1 == null && person.Email2 == null))
                return CommandResult.Failure<string>("Invalid Emails", null);

            string sEmail = person.Email1?.Trim();
            if (!string.IsNullOrEmpty(sEmail) && IsValidEmail(sEmail))
                return CommandResult.Success<string>(sEmail);

            // Email2 is consulted only when Email1 is null, blank after trimming or rejected by
            // IsValidEmail.
            sEmail = person.Email2?.Trim();
            if (!string.IsNullOrEmpty(sEmail) && IsValidEmail(sEmail))
                return CommandResult.Success<string>(sEmail);

            // Uses the same failure text as the null case, so callers cannot tell a missing person
            // from invalid addresses.
            return CommandResult.Failure<string>("Invalid Emails", null);
        }

        /// <summary>
        /// Alert Class
        /// </summary>
        protected class Alert
        {
            /// <summary>
            /// Plain title and message pair with no behaviour of its own.
            /// </summary>
            public string Title { get; set; }
            public string Message { get; set; }

            public Alert()
            {
                //Nothing
            }
        }

        /// <summary>
        /// Email Message Class
        /// </summary>
        protected class EmailMessage
        {
            /// <summary>
            /// Data carrier for one outgoing email: sender and recipient addresses, the recipient
            /// person's uid and name, subject, body, and whether the body is HTML.
            /// </summary>
            public string FromEmailAddress { get; set; }
            public string ToEmailAddress { get; set; }
            public string EmailSubjectLine { get; set; }
            public string EmailBodyContent { get; set; }
            public bool IsBodyHtmlContent { get; set; }
            public string NameOfEmail { get; set; }
            public Guid ToPersonUid { get; set; }
            public string ToPersonFullName { get; set; }
            public string EmailKeyName { get; set; }

            public EmailMessage()
            {
                //Nothing
            }
        }
        /// <summary>
        /// Compare a string to the required URL syntax (Including Schemes)
        /// </summary>
        /// <param name="urlAddress"></param>
        /// <returns></returns>
        protected bool URLSyntaxValidationIncludeSchemes(string urlAddress)
        {
            /* Empty does not fail (check before calling if it is required field) */
            if (string.IsNullOrEmpty(urlAddress))
                return true;

            // Empty input returns true here as well, so a derived class that calls this directly
            // gets the same rule as IsValidURLSyntax.
            bool bRC = false;
            // The static Regex.Match call is case-sensitive, so the scheme must be lowercase to
            // match this pattern.
            if (System.Text.RegularExpressions.Regex.Match(urlAddress, MatchUrlPattern02).Success)
            {
                bRC = true;
            }
            else
            {
                bRC = false;
            }

            return bRC;
        }
        /// <summary>
        /// This performs an url syntax validation Ignoring the schemes. We are treating this as a relative URL
        /// which tells the browser (Internet Explorer) how to find the address.  For the default browser like if someone deletes
        /// the internet explorer
        /// </summary>
        /// <param name="urlAddress"></param>
        /// <returns></returns>
        protected bool URLSyntaxValidationNoSchemes(string urlAddress)
        {
            /* Empty does not fail (check before calling if it is required field) */
            if (string.IsNullOrEmpty(urlAddress))
                return true;

            bool bRC = false;
            // Same match as the scheme version but against the pattern with no scheme prefix.
            if (System.Text.RegularExpressions.Regex.Match(urlAddress, MatchUrlPattern02NoScheme).Success)
            {
                bRC = true;
            }
            else
            {
                bRC = false;
            }

            return bRC;
        }
        /// <summary>
        /// Returns true only when neither the configuration checks nor the patient checks produced
        /// text. ValidationMessage is reset on entry, so it stays empty on success.
        /// </summary>
        protected bool CanSendPrmMessageToPatientPortal(Neo.Core.ObjectContext oc, Guid ToPersonUid, ref string ValidationMessage)
        {
            bool bCanSendMessageToPatientPortal = true;
            StringBuilder sbValidateMessageErrors = new StringBuilder();
            StringBuilder sbValidateMessagePatientErrors = new StringBuilder();
            ValidationMessage = string.Empty;

            #region Load Database Objects
            PracticeSettingsFactory psf = new PracticeSettingsFactory(oc);
            // Every settings row is loaded, but the validators read only the first entry of this
            // list.
            IEntityObjectList<PracticeSettings> psl = psf.FindAllObjects();

            // The validators search only within this result. A product parameter left out of this
            // filter behaves as if its row did not exist.
            string inListProductParameterWhere = "ProductParameterUid in ('EFBB66F7-AFBB-421D-8A99-697D36FF5625','5B780E05-5DCC-44DE-A617-52D7F4A118D8','BA5D6DF9-8124-4A90-94C3-2FE739597F1C')";
            ListProductParameterFactory lpf = new ListProductParameterFactory(oc);
            IEntityObjectList<ListProductParameter> lppl = lpf.Find(inListProductParameterWhere);

            // The order fixes the order of the sections in the message. Each validator adds a
            // blank-line separator only when the builder already holds text from an earlier one.
            ValidatePatientPortalKioskConfiguration(psl, lppl, sbValidateMessageErrors);
            ValidatePatientMessageRoutingConfiguration(psl, lppl, sbValidateMessageErrors);
            ValidatePatientInternetEmailConfiguration(psl, lppl, sbValidateMessageErrors);
            // Patient lookups run only when a recipient is given. With Guid.Empty, only the
            // practice configuration is checked.
            if (ToPersonUid != Guid.Empty)
            {
                PersonFactory pf = new PersonFactory(oc);
                // Person and PersonWeb rows are both looked up by the same person uid.
                IEntityObjectList<Person> pl = pf.Find(string.Format("{0}={{0}}", PersonBase.Column.PersonUid), new object[] { ToPersonUid });

                PersonWebFactory pwf = new PersonWebFactory(oc);
                IEntityObjectList<PersonWeb> pwl = pwf.Find($"{PersonWebBase.Column.PersonUid}={{0}}", new object[] { ToPersonUid });

                // Patient problems go to a separate builder so they can be reported under their
                // own header, and only when configuration passed.
                ValidatePatientEmailAndPortalAccounts(pl, pwl, sbValidateMessagePatientErrors);
            }
            #endregion Load Database Objects

            /* Patient Portal Kiosk, Route Message, or Patient Email identified missing or inactive */
            if (!string.IsNullOrEmpty(sbValidateMessageErrors.ToString()))
            {
                // Configuration errors take precedence: when any exist, patient errors are not
                // included in the message.
                StringBuilder sbHeader = new StringBuilder();
                sbHeader.AppendFormat("Patient messaging is not enabled.  Please configure the following Practice Settings items located on the Portal Configuration tab.");
                sbHeader.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

                // Header and error list are joined as header, two newlines, then the sections.
                ValidationMessage = sbHeader.ToString() + sbValidateMessageErrors.ToString();
                bCanSendMessageToPatientPortal = false;
            }
            else if (!string.IsNullOrEmpty(sbValidateMessagePatientErrors.ToString()))
            {
                /* Check associated patient Email and Portal Account configuration Setup failed */
                ValidationMessage += "The respective patient is not able to receive messages.  Please configure the following items.";
                // Reached only when configuration is complete but the patient check failed.
                ValidationMessage += Environment.NewLine + Environment.NewLine;
                ValidationMessage += sbValidateMessagePatientErrors.ToString();
                bCanSendMessageToPatientPortal = false;
            }

            return bCanSendMessageToPatientPortal;
        }

        /// <summary>
        /// Builds its own text and appends it to _sbMsg only when something failed. Only the first
        /// Person in the list is examined.
        /// </summary>
        protected void ValidatePatientEmailAndPortalAccounts(IEntityObjectList<Person> _pl, IEntityObjectList<PersonWeb> _pwl, StringBuilder _sbMsg)
        {
            StringBuilder sbErrorMsg = new StringBuilder();

            // Without a person there is nothing more to inspect, so both the demographics and
            // portal items are reported and the method returns early.
            if (_pl is null || _pl.Count <= 0)
            {
                /* Could not find the Person Demographics */
                sbErrorMsg.AppendFormat("  Patient Demographics :{0}", Environment.NewLine);
                sbErrorMsg.AppendFormat("    Enter patient email address{0}{1}", Environment.NewLine, Environment.NewLine);

                sbErrorMsg.AppendFormat("  Patient Portal :{0}", Environment.NewLine);
                sbErrorMsg.AppendFormat("    Create Patient Portal account");

                _sbMsg.AppendFormat("{0}", sbErrorMsg.ToString());
                return;
            }

            // Uses the same Email1-then-Email2 rule as GetValidEmail, so a valid Email2 alone is
            // enough.
            CommandResult<string> resultValidEmail = GetValidEmail(_pl[0]);
            if (!resultValidEmail.IsSuccess)
            {
                sbErrorMsg.AppendFormat("  Patient Demographics :{0}", Environment.NewLine);
                sbErrorMsg.AppendFormat("    Enter valid patient email address");
            }

            // The blank-line separator is added only when the demographics section was written
            // first.
            if (_pwl is null || _pwl.Count <= 0)
            {
                /* Could not find the Person Web Account */
                if (sbErrorMsg.Length > 0)
                    sbErrorMsg.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

                sbErrorMsg.AppendFormat("  Patient Portal :{0}", Environment.NewLine);
                sbErrorMsg.AppendFormat("    Create Patient Portal account");
            }
            else 
            {
                // The link lookup uses the person's own object context rather than receiving one.
                RelPatientPersonWebFactory patientPortalWebFactory = new RelPatientPersonWebFactory(_pl[0].Context);
                // Looks up the first link row for the person's uid.
                RelPatientPersonWeb webAccountLink = patientPortalWebFactory.FindFirst(
                    whereClause: $"{RelPatientPersonWebBase.Column.PersonUid} = {{0}} and {RelPatientPersonWebBase.Column.PatientUid} = {{0}}",
                    args: new object[] { _pl[0].PersonUid });

                // A missing link row adds no error. Only a row that exists with Inactive other
                // than False is reported.
                if (webAccountLink is not null && webAccountLink.Inactive != RelPatientPersonWebBase.Inactives.False)
                {
                    /* Person Web Account found but disabled */
                    if (sbErrorMsg.Length > 0)
                        sbErrorMsg.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

                    sbErrorMsg.AppendFormat("  Patient Portal :{0}", Environment.NewLine);
                    sbErrorMsg.AppendFormat("    Patient web account is not active");
                }
            }

            // Empty text means the patient passed, and nothing is appended to the shared builder.
            if (sbErrorMsg.Length > 0)
                _sbMsg.AppendFormat("{0}", sbErrorMsg.ToString());
        }
        /// <summary>
        /// Verify PatientPortalKiosk flag is true
        /// </summary>
        protected void ValidatePatientPortalKioskConfiguration(IEntityObjectList<PracticeSettings> _psl, IEntityObjectList<ListProductParameter> _lppl, StringBuilder _sbMsg)
        {
            // Starts as not enabled. It becomes enabled only if some matching row has BoolValue
            // true, and its Inactive flag is not consulted.
            bool bValidPatientPortalKioskEnabled = false;
            StringBuilder sbErrorMsg = new StringBuilder();

            /*
             * When called ValidationErrorMessage may already have text from previous message
             *  If so need to add a line break for display
             */
            if (_sbMsg.ToString().Length > 0)
                sbErrorMsg.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

            // The section text is built up front and appended only if the check fails.
            sbErrorMsg.AppendFormat("  Patient Portal/Kiosk Configuration :{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Allow Patients to Send/Receive Messages");

            // Every row is visited. Once a true value is seen, later rows cannot turn the flag
            // back off.
            foreach (ListProductParameter lpp in _lppl)
            {
                if (lpp.ProductParameterUid == new Guid("5B780E05-5DCC-44DE-A617-52D7F4A118D8"))
                {
                    if (lpp.BoolValue)
                        bValidPatientPortalKioskEnabled = true;
                }
            }

            // If the parameter row is absent, the flag stays false and the section is reported.
            if (!bValidPatientPortalKioskEnabled)
                _sbMsg.AppendFormat("{0}", sbErrorMsg.ToString());
        }
        /// <summary>
        /// Unless PatientPortalRouteMessagesByServiceSite flag is true, verify all message
        /// routing queues are defined 
        /// </summary>
        protected void ValidatePatientMessageRoutingConfiguration(IEntityObjectList<PracticeSettings> _psl, IEntityObjectList<ListProductParameter> _lppl, StringBuilder _sbMsg)
        {
            /* Messages routed by service site, no queues to check */
            if (_lppl.
                Cast<ListProductParameter>().
                Where(lpp => lpp.ProductParameterUid == SystemGuid.ProductParameter_PatientPortalRouteMessagesByServiceSite).
                Any(lpp => lpp.BoolValue && !lpp.Inactive))
                return;

            // Reaching this line means no active row has the route-by-service-site flag set, so
            // each question type must have a routing queue.
            bool bValidAllPatientMessageTypesHaveQueues = true;
            StringBuilder sbErrorMsg = new StringBuilder();

            /*
             * When called ValidationErrorMessage may already have text from previous message
             *  If so need to add a line break for display
             */
            if (_sbMsg.ToString().Length > 0)
                sbErrorMsg.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

            sbErrorMsg.AppendFormat("  Patient Message Routing :{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Question - General{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Question - Appointments{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Question - Billing{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Question - Demographics{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Question - Prescription Drugs");

            // When the settings list or RoutePatientMessages is null, the flag stays true and no
            // routing section is added.
            if (_psl != null && _psl[0].RoutePatientMessages != null)
            {
                // Each check runs only while the earlier ones passed, so the first missing
                // question type ends the testing.
                if (bValidAllPatientMessageTypesHaveQueues)
                {
                    // Does a substring search on the text of RoutePatientMessages. For example,
                    // text containing the general and appointment uids but not the billing uid
                    // fails at the billing check.
                    if (_psl[0].RoutePatientMessages.ToString().IndexOf(SystemGuid.PatientGeneralQuestionSubMessageType.ToString()) < 0)
                        bValidAllPatientMessageTypesHaveQueues = false;
                }
                if (bValidAllPatientMessageTypesHaveQueues)
                {
                    if (_psl[0].RoutePatientMessages.ToString().IndexOf(SystemGuid.PatientAppointmentQuestionSubMessageType.ToString()) < 0)
                        bValidAllPatientMessageTypesHaveQueues = false;
                }
                if (bValidAllPatientMessageTypesHaveQueues)
                {
                    if (_psl[0].RoutePatientMessages.ToString().IndexOf(SystemGuid.PatientBillingQuestionSubMessageType.ToString()) < 0)
                        bValidAllPatientMessageTypesHaveQueues = false;
                }
                if (bValidAllPatientMessageTypesHaveQueues)
                {
                    if (_psl[0].RoutePatientMessages.ToString().IndexOf(SystemGuid.PatientDemographicsQuestionSubMessageType.ToString()) < 0)
                        bValidAllPatientMessageTypesHaveQueues = false;
                }
                if (bValidAllPatientMessageTypesHaveQueues)
                {
                    if (_psl[0].RoutePatientMessages.ToString().IndexOf(SystemGuid.PatientRxQuestionSubMessageType.ToString()) < 0)
                        bValidAllPatientMessageTypesHaveQueues = false;
                }
            }

            // The section always lists all five question types, whichever one was missing.
            if (!bValidAllPatientMessageTypesHaveQueues)
                _sbMsg.AppendFormat("{0}", sbErrorMsg.ToString());
        }
        /// <summary>
        /// Verify:
        ///  PatientEmails.Enable Patient Email
        ///  Check LPP PracticeFromEmail Record
        /// </summary>
        protected void ValidatePatientInternetEmailConfiguration(IEntityObjectList<PracticeSettings> _psl, IEntityObjectList<ListProductParameter> _lppl, StringBuilder _sbMsg)
        {
            // Starts as valid. It fails if the practice from-email parameter row exists with an
            // empty value, or if the Enable Patient Email entry is not checked.
            bool bValidPatientEmail = true;
            StringBuilder sbErrorMsg = new StringBuilder();

            /*
             * When called ValidationErrorMessage may already have text from previous message
             *  If so need to add a line break for display
             */
            if (_sbMsg.ToString().Length > 0)
                sbErrorMsg.AppendFormat("{0}{1}", Environment.NewLine, Environment.NewLine);

            sbErrorMsg.AppendFormat("  Patient Internet Email :{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Enable Sending Internet Emails to patients{0}", Environment.NewLine);
            sbErrorMsg.AppendFormat("    Practice from email{0}", Environment.NewLine);

            foreach (ListProductParameter lpp in _lppl)
            {
                // Stops at the first from-email row with no value. If no such row is present, this
                // loop adds no failure.
                if ((lpp.ProductParameterUid == SystemGuid.ProductParameter_Practice_From_Email) && (string.IsNullOrEmpty(lpp.StringValue)))
                {
                    bValidPatientEmail = false;
                    break;
                }
            }

            // Skipped once already invalid. IsAttributeEnabled returns false for missing settings,
            // a missing entry or a null Checked value.
            if (bValidPatientEmail && !IsAttributeEnabled(_psl[0].PatientEmails, PatientEmailNameAttribute_ENABLE_PATIENT_EMAIL))
                bValidPatientEmail = false;

            // One section covers both causes, so the message does not say which item failed.
            if (!bValidPatientEmail)
                _sbMsg.AppendFormat("{0}", sbErrorMsg.ToString());
        }
        /// <summary>
        ///     Check if can send email
        /// </summary>
        protected bool CanSendInternetEmail(Neo.Core.ObjectContext oc, Guid ToPersonUid, Guid ProviderUid)
        {
            // Convenience overload for callers that only need the yes/no answer and not the reason
            // text.
            string outMessage = null;
            return CanSendInternetEmail(oc, ToPersonUid, ProviderUid, ref outMessage);
        }
        /// <summary>
        /// Succeeds if either the new-patient welcome email or the new-portal welcome email is
        /// allowed. OutMessage holds the reason from the last failing step.
        /// </summary>
        protected bool CanSendInternetEmail(Neo.Core.ObjectContext oc, Guid ToPersonUid, Guid ProviderUid, ref string OutMessage)
        {
            bool bRC = false;
            string sPracticeName = string.Empty;
            PatientInternetEmails PracticeEmails = null;
            bool bHaveProvider = false;
            bool bUsePracticeProviderEmailSettings = false;
            PatientInternetEmails ProviderEmails = null;
            string sPracticeFromEmailAddress = string.Empty;
            string sDisplayEmailAddress = string.Empty;

            // Retrieve Practice Settings
            bRC = RetrievePracticeSettings(oc, ref sPracticeName, ref sDisplayEmailAddress, ref PracticeEmails, ref OutMessage);
            // Stops here when the practice from-email address is missing or fails syntax
            // validation.
            if (!bRC)
                return false;

            // Have Provider ? then Retrieve Provider Settings
            bRC = RetrieveProviderSettings(oc, ToPersonUid, ProviderUid, ref bHaveProvider, ref ProviderEmails, ref bUsePracticeProviderEmailSettings, ref OutMessage);
            // OutMessage is overwritten by the provider lookup, which clears it before returning.
            if (!bRC)
                return false;
            // The practice override is taken first, then fully replaced whenever provider emails
            // exist. For example, if the practice overrides with X and the provider entry keeps
            // the default, the result is the default template, not X.
            System.Guid tgtWelcomeMessageGuid = RetrieveTemplateUidOverrideFromPatientInternetEmails(PracticeEmails, PatientEmailNameAttribute_NEW_PATIENT_WELCOME_EMAIL, SystemGuid.DefaultPatientWelcomeEmailTemplate);
            if (null != ProviderEmails)
            {
                tgtWelcomeMessageGuid = RetrieveTemplateUidOverrideFromPatientInternetEmails(ProviderEmails, PatientEmailNameAttribute_NEW_PATIENT_WELCOME_EMAIL, SystemGuid.DefaultPatientWelcomeEmailTemplate);
            }
            // A true result here returns at once. Otherwise the portal welcome template gets its
            // own chance below.
            if (CanSendEmail(tgtWelcomeMessageGuid, PracticeEmails, bHaveProvider, ProviderEmails, bUsePracticeProviderEmailSettings, ref OutMessage))
                return true;

            tgtWelcomeMessageGuid = RetrieveTemplateUidOverrideFromPatientInternetEmails(PracticeEmails, PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL, SystemGuid.DefaultPortalWelcomeEmailTemplate);
            if (null != ProviderEmails)
            {
                tgtWelcomeMessageGuid = RetrieveTemplateUidOverrideFromPatientInternetEmails(ProviderEmails, PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL, SystemGuid.DefaultPortalWelcomeEmailTemplate);
            }
            if (CanSendEmail(tgtWelcomeMessageGuid, PracticeEmails, bHaveProvider, ProviderEmails, bUsePracticeProviderEmailSettings, ref OutMessage))
                return true;

            // Both templates were refused. OutMessage holds the reason from the portal welcome
            // check.
            return false;
        }

        /// <summary>
        /// Returns the default uid unless the first entry whose name matches carries a different
        /// template uid. Only that first matching entry is considered.
        /// </summary>
        protected Guid RetrieveTemplateUidOverrideFromPatientInternetEmails(
            PatientInternetEmails inPatientInterneetEmails,
            string inPatientEmailKeyName,
            Guid inDefaultTemplateUid)
        {
            Guid tgtGuidVarWelcomeMessage = inDefaultTemplateUid;
            foreach (PatientInternetEmails.PatientEmail temp in inPatientInterneetEmails.PatientEmails)
            {
                if (temp.Name == inPatientEmailKeyName)
                {
                    // When the entry's uid equals the default, the default is kept. Either way the
                    // loop ends at the first name match.
                    if ((temp.FormattingTemplateUid != inDefaultTemplateUid))
                    {
                        tgtGuidVarWelcomeMessage = temp.FormattingTemplateUid;
                    }
                    break;
                }

            }
            return tgtGuidVarWelcomeMessage;
        }

        /// <summary>
        /// Reads the practice name and email settings from the first practice row and the
        /// from-address from its product parameter. Returns false with a message when no usable
        /// from-address exists.
        /// </summary>
        protected bool RetrievePracticeSettings(Neo.Core.ObjectContext oc,
            ref string sPracticeName, ref string sPracticeFromEmailAddress, ref PatientInternetEmails PracticeEmails, ref string sOutMessage)
        {
            sOutMessage = string.Empty;
            sPracticeName = string.Empty;
            sPracticeFromEmailAddress = string.Empty;
            PracticeSettingsFactory pf = new PracticeSettingsFactory(oc);
            IEntityObjectList<PracticeSettings> pl = pf.FindAllObjects();
            // Indexes the first row directly, so at least one practice settings row is expected.
            sPracticeName = pl[0].Name;
            PracticeEmails = pl[0].PatientEmails;

            // Retrieve List Product Parmeters
            ListProductParameterFactory lppf = new ListProductParameterFactory(oc);
            // Only the first matching parameter row is used.
            IEntityObjectList<ListProductParameter> lppl = lppf.Find(string.Format("{0}={{0}}", ListProductParameterBase.Column.ProductParameterUid), new object[] { SystemGuid.ProductParameter_Practice_From_Email });
            if (lppl is not null && lppl.Count > 0)
            {
                if (!string.IsNullOrEmpty(lppl[0].StringValue))
                {
                    sPracticeFromEmailAddress = lppl[0].StringValue;
                }
                // A value that fails syntax validation is cleared, so it is reported the same way
                // as a missing address.
                if (!IsValidEmailSyntaxOrNullOrEmpty(sPracticeFromEmailAddress))
                {
                    sPracticeFromEmailAddress = String.Empty;
                }
            }

            // Covers a missing row, an empty value and an invalid value.
            if (string.IsNullOrEmpty(sPracticeFromEmailAddress))
            {
                sOutMessage = "Practice From email address is not defined.";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Every path returns true. The outcome is carried by the ref flags: Guid.Empty or an
        /// unknown provider means no provider, and a found provider supplies its email settings and
        /// its use-practice-settings flag.
        /// </summary>
        protected bool RetrieveProviderSettings(Neo.Core.ObjectContext oc,
            Guid PersonUid, Guid ProviderUid, ref bool bHasProvider, ref PatientInternetEmails ProviderEmails, ref bool bUsePracticeSettings, ref string sOutMessage)
        {
            bool bRC = false;
            bHasProvider = false;
            ProviderEmails = null;
            bUsePracticeSettings = false;
            sOutMessage = string.Empty;

            /* Called with ProviderUid */
            if (ProviderUid == Guid.Empty)
            {
                bHasProvider = false;
                return true;
            }

            ProviderFactory opf = new ProviderFactory(oc);
            // The Provider is matched on its PersonUid column using the ProviderUid argument, so
            // the provider is identified by a person uid.
            IEntityObjectList<Provider> opl = opf.Find(string.Format("{0}={{0}}", ProviderBase.Column.PersonUid), new object[] { ProviderUid });

            if (opl != null && opl.Count > 0)
            {
                bHasProvider = true;
                // When true, CanSendEmail ignores ProviderEmails and judges by the practice
                // entries.
                bUsePracticeSettings = opl[0].UsePracticeSettingsPatientEmails;
                ProviderEmails = opl[0].PatientEmails;
                bRC = true;
            }
            else
            {
                bHasProvider = false;
                bRC = true;
            }
            return bRC;
        }
        /// <summary>
        /// Variant that starts from the patient's person uid. It fails only when no patient row is
        /// found, and otherwise follows the patient's provider link.
        /// </summary>
        protected bool RetrieveProviderSettings(Neo.Core.ObjectContext oc,
            Guid PersonUid, ref bool bHasProvider, ref PatientInternetEmails ProviderEmails, ref bool bUsePracticeSettings, ref string sOutMessage)
        {
            bHasProvider = false;
            ProviderEmails = null;
            bUsePracticeSettings = false;
            sOutMessage = string.Empty;

            /* Need to retrieve the Patient first.  Called with PersonUid */
            PatientFactory ppf = new PatientFactory(oc);
            IEntityObjectList<Patient> ppl = ppf.Find(string.Format("{0}={{0}}", ProviderBase.Column.PersonUid), new object[] { PersonUid });

            if (ppl == null || ppl.Count <= 0)
            {
                sOutMessage = "Person is not a patient."; /* Person trying to use is not a Patient */
                return false;
            }

            // The database null is checked before ProviderUid is read, and a patient with no
            // provider is reported as having none.
            if (ppl[0].IsDBNullValue(PatientBase.Column.ProviderUid))
            {
                bHasProvider = false;
                return true;
            }

            /* Then retrieve Patient Provider settings */
            ProviderFactory opf = new ProviderFactory(oc);
            // Looked up by PersonUid in the same way as the other overload.
            IEntityObjectList<Provider> opl = opf.Find(string.Format("{0}={{0}}", ProviderBase.Column.PersonUid), new object[] { ppl[0].ProviderUid });

            // A provider uid with no Provider row is treated the same as having no provider.
            if (opl == null || opl.Count <= 0)
            {
                bHasProvider = false;
                return true;
            }

            bHasProvider = true;
            bUsePracticeSettings = opl[0].UsePracticeSettingsPatientEmails;
            ProviderEmails = opl[0].PatientEmails;
            return true;
        }

        /// <summary>
        /// Picks one of three rule sets. With no provider, only the practice switches matter. With
        /// a provider that uses practice settings, the practice entries are used. Otherwise the
        /// provider's entries decide. The template applies only in the last two cases.
        /// </summary>
        protected bool CanSendEmail(Guid FormattingTemplateUid, PatientInternetEmails PracticeEmails,
            bool HasProvider, PatientInternetEmails ProviderEmails, bool UsePracticeSettings, ref string sOutMessage)
        {
            bool bRC = false;
            sOutMessage = string.Empty;

            // Without a provider, the template is not consulted. Both Enable Patient Email and
            // Send Emails to Patients without Provider must be checked in the practice settings.
            if (HasProvider == false)
            {
                if (IsAttributeEnabled(PracticeEmails, PatientEmailNameAttribute_ENABLE_PATIENT_EMAIL))
                {
                    if (IsAttributeEnabled(PracticeEmails, PatientEmailNameAttribute_SEND_EMAILS_TO_PATIENTS_WITHOUT_PROVIDER))
                    {
                        sOutMessage = string.Empty;
                        bRC = true;
                    }
                    else
                    {
                        sOutMessage = "Practice setting 'Send Emails to Patients without Provider' is turned off.";
                        bRC = false;
                    }
                }
                else
                {
                    sOutMessage = "Practice setting 'Enable Patient Email' is turned off.";
                    bRC = false;
                }
                return bRC;
            }

            /*
             * Note -
             * Change Portal Password
             *  SystemGuid.DefaultPortalChangePasswordEmailTemplate is
             *  an emailFormattingTemplateUid but not found in PatientInternetEmails settings.
             *
             *  So it needs to be converted to NEW_PORTAL_WELCOME_MESSAGE
             */
            Guid ProcessedFormattingTemplateUid = FormattingTemplateUid;
            // No entry carries the change-password uid, so it is mapped to the practice's
            // new-portal welcome template (override or default) before the lookup.
            if (UsePracticeSettings)
            {
                if (ProcessedFormattingTemplateUid == SystemGuid.DefaultPortalChangePasswordEmailTemplate)
                {
                    /* Convert Default Portal Change Password to 'Portal New Patient Email' */
                    ProcessedFormattingTemplateUid = RetrieveTemplateUidOverrideFromPatientInternetEmails(
                        PracticeEmails,
                        PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL,
                        SystemGuid.DefaultPortalWelcomeEmailTemplate);
                }
                if (IsAttributeEnabled(PracticeEmails, PatientEmailNameAttribute_ENABLE_PATIENT_EMAIL))
                {
                    // The notification template passes without its own switch, and it is tested
                    // against the original argument. Any other template needs a checked entry with
                    // the processed uid. For example, change-password mapped to override X passes
                    // if entry X is checked.
                    if (FormattingTemplateUid == SystemGuid.DefaultPortalMessageNotificationEmailTemplate ||
                        IsAttributeEnabled(PracticeEmails, ProcessedFormattingTemplateUid))
                    {
                        sOutMessage = string.Empty;
                        bRC = true;
                    }
                    else
                    {
                        // GetAttributeName returns a fixed fallback text when no entry carries
                        // this uid.
                        sOutMessage = "Practice setting '" + GetAttributeName(PracticeEmails, ProcessedFormattingTemplateUid) + "' is turned off.";
                        bRC = false;
                    }
                }
                else
                {
                    sOutMessage = "Practice setting 'Enable Patient Email' is turned off.";
                    bRC = false;
                }
                return bRC;
            }

            /* Note - Change Portal Password is a Unique Guid but not a FormattedTemplateUid */
            if (ProviderEmails != null && ProcessedFormattingTemplateUid == SystemGuid.DefaultPortalChangePasswordEmailTemplate)
            {
                /* Convert Default Portal Change Password to 'Portal New Patient Email' */
                ProcessedFormattingTemplateUid = RetrieveTemplateUidOverrideFromPatientInternetEmails(
                    ProviderEmails,
                    PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL,
                    SystemGuid.DefaultPortalWelcomeEmailTemplate);
            }
            // IsAttributeEnabled returns false for null, so a provider without email settings gets
            // the 'Enable Patient Email' message.
            if (IsAttributeEnabled(ProviderEmails, PatientEmailNameAttribute_ENABLE_PATIENT_EMAIL))
            {
                // The same notification exemption and processed-uid check as the practice branch,
                // applied to the provider entries.
                if (FormattingTemplateUid == SystemGuid.DefaultPortalMessageNotificationEmailTemplate ||
                    IsAttributeEnabled(ProviderEmails, ProcessedFormattingTemplateUid))
                {
                    sOutMessage = string.Empty;
                    bRC = true;
                }
                else
                {
                    // The message names the provider setting by its display label from
                    // GetAttributeName.
                    sOutMessage = "Provider setting '" + GetAttributeName(ProviderEmails, ProcessedFormattingTemplateUid) + "' is turned off.";
                    bRC = false;
                }
            }
            else
            {
                sOutMessage = "Provider setting 'Enable Patient Email' is turned off.";
                bRC = false;
            }
            return bRC;
        }
        /// <summary>
        /// The first entry with the given name decides the result. A null settings object, no
        /// matching name or a database-null Checked value all give false.
        /// </summary>
        protected bool IsAttributeEnabled(PatientInternetEmails patientInternetEmails, string sName)
        {
            bool bRC = false;
            if (null != patientInternetEmails)
            {
                foreach (PatientInternetEmails.PatientEmail temp in patientInternetEmails.PatientEmails)
                {
                    if (temp.Name == sName)
                    {
                        // Null is tested through the row before the nullable property is read, so
                        // a database-null value counts as not checked.
                        if (temp.IsDBNullValue(PatientInternetEmails.PatientEmail.Column.Checked))
                        {
                            break;
                        }
                        bRC = temp.Checked.GetValueOrDefault();
                        break;
                    }
                }
            }
            return bRC;
        }

        /// <summary>
        /// Same rule as the name overload, except entries are matched by template uid. When several
        /// entries share a uid, the first one wins.
        /// </summary>
        protected bool IsAttributeEnabled(PatientInternetEmails patientInternetEmails, Guid FormattingTemplateUid)
        {
            bool bRC = false;
            if (null != patientInternetEmails)
            {
                foreach (PatientInternetEmails.PatientEmail temp in patientInternetEmails.PatientEmails)
                {
                    if (temp.FormattingTemplateUid == FormattingTemplateUid)
                    {
                        if (temp.IsDBNullValue(PatientInternetEmails.PatientEmail.Column.Checked))
                        {
                            break;
                        }
                        bRC = temp.Checked.GetValueOrDefault();
                        break;
                    }
                }
            }
            return bRC;
        }
        /// <summary>
        /// Maps the first entry with the given template uid to a display label. The three known
        /// names get fixed labels, any other name is returned as stored, and no match gives the
        /// fallback text.
        /// </summary>
        protected string GetAttributeName(PatientInternetEmails patientInternetEmails, Guid FormattingTemplateUid)
        {
            string sRC = "Patient Email name is not defined.";
            if (null != patientInternetEmails)
            {
                foreach (PatientInternetEmails.PatientEmail temp in patientInternetEmails.PatientEmails)
                {
                    if (temp.FormattingTemplateUid == FormattingTemplateUid)
                    {
                        // The new-patient, new-portal and notification names have readable labels,
                        // and any other name is returned unchanged.
                        if (temp.Name == PatientEmailNameAttribute_NEW_PATIENT_WELCOME_EMAIL)
                            sRC = "Send New Patient Welcome Email";
                        else
                            if (temp.Name == PatientEmailNameAttribute_NEW_PORTAL_WELCOME_EMAIL)
                            sRC = "Send New Patient Portal Welcome Email";
                        else
                                if (temp.Name == PatientEmailNameAttribute_PORTAL_NOTIFICATION_EMAIL)
                            sRC = "Send Patient Portal New Content Notification Email";
                        else
                            sRC = temp.Name;

                        break;
                    }
                }
            }
            return sRC;
        }
    }
}
