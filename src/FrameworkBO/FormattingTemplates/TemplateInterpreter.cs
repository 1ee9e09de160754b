/*
 * Fills a text control from a formatting template for a given root object uid, then saves the
 * result as HTML, RTF, PDF or plain text. The public entry points first set shared fields (object
 * context, refer-to handling, header mode, page-number placement, recipient) and then call
 * ProcessTemplate; body passes then call RemoveEmptyPages on the control. The export methods open
 * their own object context, build a control of type T through GetInterpretControl, save it, and
 * for Visit templates that qualify as a clinical summary write a record disclosure audit. All
 * settings live in instance fields, so an instance carries values such as localContext and
 * alternateHeaderRootType from one call into the next.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using FrameworkBO.FormattingTemplates.TXTextControlServices;
using cyviRix.ApplicationServer.Images;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject;
using Leadtools.Codecs;
using Neo.Core;
using TXTextControl;

namespace FrameworkBO.FormattingTemplates
{
    public partial class TemplateInterpreter
    {
        /// <summary>
        /// Public display size for signature ink; 384 by 158 gives a width to height ratio of about
        /// 2.43 to 1.
        /// </summary>
        public const int DisplaySignatureInkWidth = 384;
        public const int DisplaySignatureInkHeight = 158;

        /// <summary>
        /// When true, CreateStatements passes the raw batch XML to SaveToFile before parsing it.
        /// </summary>
        private bool saveFiles;
        private IEnumerable<XElement> referToNodes;
        /// <summary>
        /// Set before every ProcessTemplate call in this class: true from the InterpretHeader
        /// overloads, false from the body entry points.
        /// </summary>
        private bool processingHeader;
        /// <summary>
        /// Copied from the body template's PageNumberLocation and PageNumberStyle by the
        /// InterpretHeader overloads.
        /// </summary>
        private string pageNumberLocation;
        private string pageNumberStyle;
        /// <summary>
        /// Set only by the InterpretHeader overloads that take rootObjectType and never cleared in
        /// this class, so it stays on the instance for later calls.
        /// </summary>
        private string alternateHeaderRootType;
        private bool excludeLogo;
        /// <summary>
        /// Object context for lookups. Most entry points adopt a passed context only while this is
        /// null, so the first one wins. InterpretForSingleSection and the context-taking Interpret
        /// overload overwrite it unconditionally.
        /// </summary>
        private ObjectContext localContext;
        /// <summary>
        /// Created in the constructor and used only by HandleRecordDisclosureAudit.
        /// </summary>
        private IRecordDisclosureAuditCreator recordDisclosureAuditCreator;
        /// <summary>
        /// Every PDF save here calls its FixSymbolFonts on the control first.
        /// </summary>
        private TXTextControlFormattingService _txTextControlFormattingService;
        /// <summary>
        /// Stored by the four-argument Interpret; the overloads without a recipient pass
        /// Guid.Empty.
        /// </summary>
        private Guid receipientProviderUid;
        private bool prmImageInitialized;
        private RasterCodecs rasterCodecs;
        private PrmImage prmImage;
        /// <summary>
        /// Set by the Interpret overload that takes inEmbeddedParms, just before it delegates.
        /// </summary>
        private string embeddedParms;
        /// <summary>
        /// Raw batch XML and its parsed form, both filled by CreateStatements.
        /// </summary>
        private string statementBatchXML;
        private int nextStatement;
        private XDocument statementBatchDocument;
        private XElement currentDerivedXml;
        private UIParameters uiParameters;
        /// <summary>
        /// Starts as parameters built from a default CustomNoteParameters value and is replaced by
        /// the TemplateParameters constructor.
        /// </summary>
        protected TemplateParameters tpParameters;
        /// <summary>
        /// Set by the Interpret overload that takes RPN options.
        /// </summary>
        private cyviRix.FrameworkBO.Util.RPNOptions userRPNOptions;
        /// <summary>
        /// Set by both Interpret overloads that take fromOPS; it defaults to false there.
        /// </summary>
        private bool calledFromOPS;
        private bool faxToReferringProvider;
        private bool faxToReferralProvider;
        private bool faxToPatient;
        private bool faxToPrimaryCareProvider;
        private Guid generationUid;
        private cyviRix.FrameworkBO.Util.ChartAccess.RestrictedPatient restrictedPatientItems;
        private bool anyItemsRestricted;
        private bool createIndex;
        private bool fromVisitText;
        /// <summary>
        /// Tag prefixes for Navigation and Format elements; the trailing space means only a tag
        /// name followed by attributes matches.
        /// </summary>
        private const string naviString = "<Navigation ";
        private Guid assessmentFormUid;
        private int linksLength;
        private const string formatString = "<Format ";

        /// <summary>
        /// Ballot box glyphs for unchecked and checked boxes, and a radio button glyph for a
        /// selected option.
        /// </summary>
        private readonly string UNCHECKED = '☐'.ToString();
        private readonly string CHECKED = '☑'.ToString();
        private readonly string SELECTED_RADIO_BUTTON = "🔘";
        private readonly string HYPERLINK = "hyperlink";
        private readonly string _dynamicId = "DynamicId";
        private int lastFieldID = 1;
        private int lastTableID = 50;
        /// <summary>
        /// Attachment size limits: 1,400,000 in general, 34,000,000 for TIF and 13,000,000 for PDF.
        /// </summary>
        private int maxAttachmentAllowed = 1400000;
        private int maxTifAttachmentAllowed = 34000000;
        private int maxPDFAttachmentAllowed = 13000000;
        /// <summary>
        /// Both start at -1; maxReferTo is what the seven-argument Interpret returns.
        /// </summary>
        private int referToCount = -1;
        private int maxReferTo = -1;
        /// <summary>
        /// Defaults to true; the entry points recompute it from IsServerTextControl before
        /// processing.
        /// </summary>
        private bool ignoreReferTo = true;
        /// <summary>
        /// The constructor fills this with the four fax-target field names.
        /// </summary>
        private List<string> faxFieldNames = new List<string>();
        /// <summary>
        /// The constructor fills this with ten field names, covering vitals flows, filtered
        /// medication histories and the visit confidential note.
        /// </summary>
        private List<string> fieldsNeedingParms = new List<string>();
        private int lastStatement = -1;
        private readonly string _bold = "bold";
        private readonly string _italic = "italic";
        private readonly string _underline = "underline";
        private readonly string _strikethru = "strikethru";
        /// <summary>
        /// Wraps text in a minimal XHTML page at 10pt Arial. InterpretToHTML and InterpretToRTF
        /// both use it for error output, so a failed RTF export returns HTML.
        /// </summary>
        private string htmlHeader = "<?xml version=\"1.0\" ?><!DOCTYPE html          PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\"\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta content=\"TX151HTM 15.1.303.503\" name=\"GENERATOR\" /><title></title></head><body style=\"font-family:'Arial';font-size:12pt;text-align:left;\"><p style=\"margin-top:0pt;margin-bottom:0pt;\"><span style=\"font-size:10pt;\">";
        private string htmlTrailer = "</span></p></body></html>";
        /// <summary>
        /// Maps index requests by string key; PrepareIndexRequest is called when createIndex is
        /// set.
        /// </summary>
        private Dictionary<string, string> indexRequests = new Dictionary<string, string>();
        private System.Text.StringBuilder passthruParms = new System.Text.StringBuilder();
        private int linksOffset = 2;
        private List<int> targetFieldIds = new List<int>();
        private List<string> targetText = new List<string>();
        private List<int> linkLocation = new List<int>();
        private List<string> hyperlinkText = new List<string>();
        private int idOffset = 666;
        private int tableIdOffset = 1110;
        private System.Drawing.Color tableBorder = System.Drawing.Color.Black;
        private float sizingFactor = 1f;
        private string overrideScale = "100";

        /// <summary>
        /// Fills the name lists, creates the audit creator and formatting service, and sets default
        /// template parameters. The other constructors chain here first, so these lists are always
        /// filled.
        /// </summary>
        public TemplateInterpreter()
        {
            faxFieldNames.Add("FaxToReferringProvider");
            faxFieldNames.Add("FaxToReferralProvider");
            faxFieldNames.Add("FaxToPatient");
            faxFieldNames.Add("FaxToPrimaryCareProvider");
            fieldsNeedingParms.Add("PatientVitalsFlow");
            fieldsNeedingParms.Add("PatientVitalsFlowMetric");
            fieldsNeedingParms.Add("VisitVitalsFlow");
            fieldsNeedingParms.Add("VisitVitalsFlowMetric");
            fieldsNeedingParms.Add("VitalsFlow");
            fieldsNeedingParms.Add("VitalsFlowMetric");
            fieldsNeedingParms.Add("FilteredMedicationHistory");
            fieldsNeedingParms.Add("VisitFilteredMedicationHistory");
            fieldsNeedingParms.Add("PatientFilteredMedicationHistory");
            fieldsNeedingParms.Add("VisitConfidentialNote");
            recordDisclosureAuditCreator = new cyviRix.FrameworkBO.Util.DisclosureReason.RecordDisclosureAuditCreator();
            _txTextControlFormattingService = new TXTextControlFormattingService();
            tpParameters = new TemplateParameters(default(ListCustomNotePrint.CustomNoteParameters));
        }

        /// <summary>
        /// Keeps the UI parameters for later processing after the default setup.
        /// </summary>
        public TemplateInterpreter(UIParameters uiParameters) : this()
        {
            this.uiParameters = uiParameters;
        }

        /// <summary>
        /// Replaces the default template parameters built by the parameterless constructor.
        /// </summary>
        public TemplateInterpreter(TemplateParameters tp) : this()
        {
            tpParameters = tp;
        }

        #region public methods
        /// <summary>
        /// Records the fromOPS flag, then runs a full body pass with no recipient provider.
        /// </summary>
        public void Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, bool fromOPS = false)
        {
            calledFromOPS = fromOPS;
            this.Interpret(template, uid, textControl, Guid.Empty);
        }

        /// <summary>
        /// Stores the RPN options and flag, and adopts inObjectContext only if no context is held
        /// yet, so an earlier context is kept.
        /// </summary>
        public void Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, cyviRix.FrameworkBO.Util.RPNOptions rpnOptions, ObjectContext inObjectContext, bool fromOPS = false)
        {
            userRPNOptions = rpnOptions;
            calledFromOPS = fromOPS;
            if (inObjectContext != null && localContext == null)
            {
                localContext = inObjectContext;
            }
            this.Interpret(template, uid, textControl, Guid.Empty);
        }

        /// <summary>
        /// Runs one body pass through InterpretForSingleSection, removes empty pages and returns
        /// maxReferTo as processing left it.
        /// </summary>
        public int Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, bool inIgnoreReferTo, ObjectContext inObjectContext,
                IEnumerable<GenericBusinessObject> subObjects = null, TXTextControl.HeaderFooterCollection hfs = null)
        {
            InterpretForSingleSection(template, uid, textControl, inIgnoreReferTo, inObjectContext, subObjects);
            RemoveEmptyPages(textControl);
            return maxReferTo;
        }

        public void InterpretWithHeader(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, ObjectContext objectContext, HeaderFooterCollection hfs)
        {
            // Refer-to handling is ignored when there is no control or the control is a server
            // control.
            ignoreReferTo = textControl != null ? textControl.IsServerTextControl : true;
            processingHeader = false;
            localContext = objectContext;
            TXTextControl.Section section = ProcessTemplate(template, uid, textControl);
        }

        private Section InterpretForSingleSection(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, bool inIgnoreReferTo, ObjectContext inObjectContext,
                IEnumerable<GenericBusinessObject> subObjects = null)
        {
            // Combines the control kind with inIgnoreReferTo using a bitwise AND. A server control
            // with inIgnoreReferTo false gives false, so the GetInterpretControl paths, which pass
            // false, always process refer-to.
            ignoreReferTo = (textControl != null ? textControl.IsServerTextControl : true) & inIgnoreReferTo;
            processingHeader = false;
            // Overwrites any held context, unlike the overloads that check for null first.
            localContext = inObjectContext;
            Section section = ProcessTemplate(template, uid, textControl, subObjects);
            return section;
        }

        /// <summary>
        /// Stores the embedded parameters in a field and then runs the normal four-argument pass.
        /// </summary>
        public void Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, Guid receipientProviderUid, string inEmbeddedParms)
        {
            embeddedParms = inEmbeddedParms;
            Interpret(template, uid, textControl, receipientProviderUid);
        }

        public void Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, Guid receipientProviderUid)
        {
            // The trace covers the whole pass including RemoveEmptyPages; its label shows "null"
            // when no template is given.
            using (new PerformanceTrace("Interpret " + (template == null ? "null" : template.Name)))
            {
            if (localContext == null)
            {
                // Falls back to the template's own context when no caller supplied one.
                localContext = template.Context;
            }

            // Without a control, ignoreReferTo keeps whatever value it already had.
            ignoreReferTo = textControl != null ? textControl.IsServerTextControl : ignoreReferTo;

            this.receipientProviderUid = receipientProviderUid;
            processingHeader = false;
            // Index requests are prepared from the template before processing, only when
            // createIndex is set.
            if (createIndex) PrepareIndexRequest(template);
            TXTextControl.Section section = ProcessTemplate(template, uid, textControl);

            RemoveEmptyPages(textControl);
            }
        }

        /// <summary>
        /// Header pass: it sets header mode and page-number placement, then processes into the
        /// control. It does not remove empty pages.
        /// </summary>
        public void InterpretHeader(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, string inpageNumberLocation, string inpageNumberStyle, bool inExcludeLogo)
        {
            if (localContext == null)
            {
                localContext = template.Context;
            }
            processingHeader = true;
            excludeLogo = inExcludeLogo;
            pageNumberLocation = inpageNumberLocation;
            pageNumberStyle = inpageNumberStyle;
            TXTextControl.Section section = ProcessTemplate(template, uid, textControl);
            
        }

        public void InterpretHeader(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, string rootObjectType, Guid uid, ITextControl textControl, string inpageNumberLocation, string inpageNumberStyle, bool inExcludeLogo)
        {
            if (localContext == null)
            {
                localContext = template.Context;
            }
            processingHeader = true;
            excludeLogo = inExcludeLogo;
            alternateHeaderRootType = rootObjectType;
            pageNumberLocation = inpageNumberLocation;
            pageNumberStyle = inpageNumberStyle;
            TXTextControl.Section section = ProcessTemplate(template, uid, textControl);
        }

        /// <summary>
        /// Rejects a null context and, unlike other overloads, replaces any held context before
        /// delegating.
        /// </summary>
        public void Interpret(Neo.Core.ObjectContext context, cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, Guid receipientProviderUid)
        {
            if (context == null)
            {
                throw new ArgumentNullException("The context was NULL");
            }
            localContext = context;
            Interpret(template, uid, textControl, receipientProviderUid);
        }

        public object Interpret(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, TXTextControl.StringStreamType outputFormat)
        {
            return null;

        }

        /// <summary>
        /// Client entry point; it renders on a PrmServerTextControl and throws DeveloperException
        /// when no database context is given.
        /// </summary>
        public string InterpretToHTMLFromClient(IDBContext dbContext, Guid uid, Guid templateUid)
        {
            if (dbContext == null)
            {
                throw new DeveloperException("The dbContext is null. Call from client may not be using SyncTaskManager client. ");
            }
            return InterpretToHTML<PrmServerTextControl>(dbContext, uid, templateUid);
        }

        /// <summary>
        /// Spits out rippin' HTML
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid that you want to HTMLify</param>
        public string InterpretToHTML<T>(IDBContext dbContext, Guid uid, Guid templateUid) where T : class, ITextControl
        {
            // Errors do not propagate; the caller gets an HTML page with the exception message and
            // stack trace.
            try
            {
                return InterpretToHtmlThrows<T>(dbContext, uid, templateUid);
            }
            catch (Exception e)
            {
                return htmlHeader + e.Message + e.StackTrace + htmlTrailer;
            }
        }

        /// <summary>
        /// Spits out HTML with no exception handling
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid that you want to HTMLify</param>
        public string InterpretToHtmlThrows<T>(IDBContext dbContext, Guid uid, Guid templateUid) where T : class, ITextControl
        {
            string returnHTML = htmlHeader + "Say what?" + htmlTrailer;

            // The context outlives the control, so the disclosure audit below runs and saves in
            // the same context after the control is disposed.
            using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter", true))
            {
                ListFormattingTemplate template;
                using (T interpretControl = GetInterpretControl<T>(context, uid, templateUid, out template))
                {
                    interpretControl.Save(out returnHTML, StringStreamType.HTMLFormat);
                }

                // Runs only after a successful save; an exception before this point skips the
                // audit.
                HandleRecordDisclosureAudit(template, uid, context);
            }

            return returnHTML;
        }

        /// <summary>
        /// Spits out rippin' RTF
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid of the template to interpret</param>
        public string InterpretToRTF<T>(IDBContext dbContext, Guid uid, Guid templateUid) where T : class, ITextControl
        {
            // Like InterpretToHTML, failures come back as the HTML error page, not as RTF.
            try
            {
                return InterpretToRtfThrows<T>(dbContext, uid, templateUid);
            }
            catch (Exception e)
            {
                return htmlHeader + e.Message + e.StackTrace + htmlTrailer;
            }
        }

        /// <summary>
        /// Spits out RTF with no exception handling
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid of the template to interpret</param>
        public string InterpretToRtfThrows<T>(IDBContext dbContext, Guid uid, Guid templateUid) where T : class, ITextControl
        {
            string returnHTML = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\r\n";
            // Same flow as InterpretToHtmlThrows, saving as rich text, followed by the disclosure
            // audit.
            using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter", true))
            {
                ListFormattingTemplate template;
                using (T interpretControl = GetInterpretControl<T>(context, uid, templateUid, out template))
                {
                    interpretControl.Save(out returnHTML, StringStreamType.RichTextFormat);
                }

                HandleRecordDisclosureAudit(template, uid, context);
            }
            return returnHTML;
        }

        /// <summary>
        /// Builds one PDF from a statement batch. It returns null when GetStatementXml yields no
        /// XML. documentSettings must be non-null here, because its fields are read without a
        /// check.
        /// </summary>
        public byte[] CreateStatements<T>(IDBContext dbContext, Guid uid, Guid templateUid, DocumentSaveSettings documentSettings, string statementXml = null) where T : class, ITextControl
        {
            byte[] returnBytes = null;
            try
            {
                using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter", true))
                {
                    // Uses statementXml when given, or looks it up for uid, and keeps it in a
                    // field for processing.
                    statementBatchXML = GetStatementXml(uid, statementXml, context);
                    if (string.IsNullOrEmpty(statementBatchXML))
                    {
                        return null;
                    }

                    if (saveFiles)
                    {
                        SaveToFile(statementBatchXML, "CreateStatements");
                    }

                    // Parsed into a field so processing can read individual statements;
                    // lastStatement keeps -1 when there are no Statement elements. For example,
                    // three Statement elements set lastStatement to 3.
                    statementBatchDocument = XDocument.Parse(statementBatchXML);
                    IEnumerable<XElement> statements = statementBatchDocument.Root.Elements("Statement");
                    if (statements != null && statements.Count() > 0)
                    {
                        lastStatement = statements.Count();
                    }

                    ListFormattingTemplate template;
                    // All statements go into one control, each one after the first as a section of its own, saved as one PDF.
                    using (T interpretControl = GetInterpretControl<T>(context, uid, templateUid, out template))
                    {
                        for (int statementIndex = 1; statementIndex < lastStatement; statementIndex++)
                            Interpret(template, uid, interpretControl, false, context, null);
                        {
                            // Subject and Author are passed as given; CreationDate falls back to
                            // the current local time.
                            SaveSettings settings = new SaveSettings
                            {
                                DocumentTitle = documentSettings.Title,
                                DocumentSubject = documentSettings.Subject,
                                Author = documentSettings.Author,
                                CreationDate = documentSettings.CreationDateTime.HasValue ? documentSettings.CreationDateTime.GetValueOrDefault() : DateTime.Now
                            };

                            // Keywords are set only when provided, leaving the library default
                            // otherwise.
                            if (documentSettings.Keywords != null)
                            {
                                settings.DocumentKeywords = documentSettings.Keywords;
                            }

                            _txTextControlFormattingService.FixSymbolFonts(interpretControl);
                            interpretControl.Save(out returnBytes, BinaryStreamType.AdobePDF, settings);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return returnBytes;
        }

        /// <summary>
        /// Spits out PDF
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid of the template to interpret</param>
        public byte[] InterpretToPDF<T>(IDBContext dbContext, Guid uid, Guid templateUid, DocumentSaveSettings documentSettings = null, NameValueCollection aofParameters = null) where T : class, ITextControl
        {
            // Failures come back as ASCII bytes of "<error>…</error>" holding the exception text,
            // so callers must inspect the bytes, not catch.
            try
            {
                return InterpretToPDFThrows<T>(dbContext, uid, templateUid, documentSettings, aofParameters);
            }
            catch (Exception e)
            {
                return System.Text.Encoding.ASCII.GetBytes(string.Format("<error>{0}</error>", e));
            }
        }

        /// <summary>
        /// Spits out PDF raising all exceptions
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid of the template to interpret</param>
        public byte[] InterpretToPDFThrows<T>(IDBContext dbContext, Guid uid, Guid templateUid, DocumentSaveSettings documentSettings, NameValueCollection aofParameters) where T : class, ITextControl
        {
            byte[] returnBytes = null;
            using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter", true))
            {
                ListFormattingTemplate template;
                using (T interpretControl = GetInterpretControl<T>(context, uid, templateUid, out template))
                {
                    // The template's parameters are parsed before its header uid and page-number
                    // settings are read below.
                    template.ParseTemplateParameters();
                    if (template.HeaderTemplateUid != Guid.Empty)
                    {
                        ListFormattingTemplate headerTemplate = new ListFormattingTemplateFactory(context).FindObject(template.HeaderTemplateUid);
                        Guid headerUid = uid;
                        // A Visit template with a Patient header gets the visit's patient uid for
                        // the header. If the visit is not found, the visit uid is used.
                        if (headerTemplate != null && template.RootObjectType == "Visit" && headerTemplate.RootObjectType == "Patient")
                        {
                            Visit visit = new VisitFactory(context).FindObject(uid);
                            if (visit != null)
                                headerUid = visit.PatientUid;
                        }
                        if (headerTemplate != null)
                        {
                            // Header pass into the whole control with the logo included, no new
                            // context and no target section.
                            InterpretHeader(headerTemplate, headerUid, interpretControl, template.PageNumberLocation, template.PageNumberStyle, false, null, null);
                        }

                    }

                    // Attachment-output parameters add a disclosure header and footer after the
                    // header template has run.
                    if (aofParameters != null)
                    {
                        FrameworkBO.Util.AttachmentOutput.AttachmentOutputFormatting formatting = new FrameworkBO.Util.AttachmentOutput.AttachmentOutputFormatting(aofParameters);
                        formatting.AddDisclosureHeaderAndFooter(interpretControl, true);
                    }

                    // Document properties are applied only with a non-empty title; a null subject
                    // or author becomes an empty string.
                    if (documentSettings != null && !string.IsNullOrEmpty(documentSettings.Title))
                    {
                        SaveSettings settings = new SaveSettings
                        {
                            DocumentTitle = documentSettings.Title,
                            DocumentSubject = string.IsNullOrEmpty(documentSettings.Subject) ? "" : documentSettings.Subject,
                            Author = string.IsNullOrEmpty(documentSettings.Author) ? "" : documentSettings.Author,
                            CreationDate = documentSettings.CreationDateTime.HasValue ? documentSettings.CreationDateTime.GetValueOrDefault() : DateTime.Now
                        };

                        if (documentSettings.Keywords != null)
                        {
                            settings.DocumentKeywords = documentSettings.Keywords;
                        }

                        _txTextControlFormattingService.FixSymbolFonts(interpretControl);
                        interpretControl.Save(out returnBytes, BinaryStreamType.AdobePDF, settings);
                    }
                    else
                    {
                        _txTextControlFormattingService.FixSymbolFonts(interpretControl);
                        interpretControl.Save(out returnBytes, BinaryStreamType.AdobePDF);
                    }
                }
                // The disclosure audit is skipped whenever attachment-output parameters are given.
                if (aofParameters == null)
                {
                    HandleRecordDisclosureAudit(template, uid, context);
                }
            }
            return returnBytes;
        }

        /// <summary>
        /// Renders one template for many root uids into a single PDF, one section each. No
        /// disclosure audit is written, and errors come back as "&lt;error&gt;" bytes.
        /// </summary>
        public byte[] InterpretToPDF<T>(IDBContext dbContext, Guid templateUid, Guid[] uids, NameValueCollection aofParameters = null) where T : class, ITextControl
        {
            byte[] returnBytes = null;

            try
            {
                using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter", true))
                {
                    using (T interpretControl = GetInterpretControl<T>(context, templateUid, uids, aofParameters))
                    {
                        _txTextControlFormattingService.FixSymbolFonts(interpretControl);
                        interpretControl.Save(out returnBytes, BinaryStreamType.AdobePDF);
                    }
                }
            }
            catch (Exception e)
            {
                return System.Text.Encoding.ASCII.GetBytes(string.Format("<error>{0}</error>", e));
            }

            return returnBytes;
        }


        /// <summary>
        /// Imagine the uid is a Visit uid.  Spits out just the plain text.
        /// </summary>
        /// <typeparam name="T">This is the type of ITextControl that will be generated</typeparam>
        /// <param name="uid">This is the root object uid of the template.  The RootObjectType can be VisitTextType and PatientTextType at the moment.  Let others know 
        /// if the text is not for a Visit and Patient Type</param>
        /// <param name="templateUid">This is the templateUid of the template to interpret</param>
        public string InterpretToText<T>(IDBContext dbContext, Guid uid, Guid templateUid) where T : class, ITextControl
        {
            // Renders and returns the plain text only; no disclosure audit is written on this
            // path.
            string returnText = null;
            using (ObjectContext context = dbContext.GetObjectContext("ServerTemplateInterpreter.InterpretToText", true))
            {
                ListFormattingTemplate dummy;
                using (T interpretControl = GetInterpretControl<T>(context, uid, templateUid, out dummy))
                {
                    interpretControl.Save(out returnText, StringStreamType.PlainText);
                }
            }
            return returnText;
        }

        #endregion

        /// <summary>
        /// Finds the template, throwing when it is missing, and creates the control. A null or
        /// empty uids array returns that blank control. Otherwise each uid is interpreted in its
        /// own child context into a new section, and its header is interpreted into that section.
        /// The control is returned undisposed and the caller owns it.
        /// </summary>
        protected T GetInterpretControl<T>(ObjectContext context, Guid templateUid, Guid[] uids, NameValueCollection aofParameters) where T : class, ITextControl
        {
            T ret = default;

            try
            {
                var template = new ListFormattingTemplateFactory(context).FindObject(templateUid);
                if (template == null)
                {
                    throw new ApplicationException(string.Format("The template was not found for uid {0}", templateUid));
                }

                ret = Activator.CreateInstance<T>();

                ret.Create();

                if (uids == null || uids.Length == 0)
                {
                    return ret;
                }

                template.ParseTemplateParameters();

                ListFormattingTemplate header = null;
                bool changeRateUids = false;

                if (template.HeaderTemplateUid != Guid.Empty)
                {
                    header = new ListFormattingTemplateFactory(context).FindObject(template.HeaderTemplateUid);
                    if (header != null && template.RootObjectType == "Visit" && header.RootObjectType == "Patient")
                    {
                        // The header needs the visit's patient uid only when a Visit body uses a
                        // Patient header.
                        changeRateUids = true;
                    }
                }

                ret.PageSize.Height = 1000;

                foreach (var uid in uids)
                {
                    using (var innerContext = ObjectContextFactory.CreateChildContext(context, "TemplateInterpreter.GetInterpretControl"))
                    {
                        var section = InterpretForSingleSection(template, uid, ret, false, innerContext);
                        // Each uid's section starts on a new page, so records do not run into each
                        // other.
                        section.Format.BreakKind = SectionBreakKind.BeginAtNewPage;
                        if (header != null)
                        {
                            Guid headerUid = uid;
                            if (changeRateUids == true)
                            {
                                Visit visit = new VisitFactory(innerContext).FindObject(uid);
                                if (visit != null)
                                    headerUid = visit.PatientUid;
                            }
                            // Clears the section's existing headers and footers so the header
                            // template fills them fresh, with the logo excluded.
                            section.HeadersAndFooters.Remove(HeaderFooterType.All);
                            InterpretHeader(header, headerUid, ret, template.PageNumberLocation, template.PageNumberStyle, true, innerContext, section);
                        }

                        // Cleared so the field does not keep the child context after this using
                        // block disposes it.
                        localContext = null;
                    }
                }

                // Empty pages are removed once, after all sections are built.
                RemoveEmptyPages(ret);

                if (aofParameters != null)
                {
                    FrameworkBO.Util.AttachmentOutput.AttachmentOutputFormatting formatting = new FrameworkBO.Util.AttachmentOutput.AttachmentOutputFormatting(aofParameters);
                    formatting.AddDisclosureHeaderAndFooter(ret, true);
                }

                return ret;
            }
            catch
            {
                ret?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Single-uid form: finds the template, throwing if missing, creates the control and runs a
        /// full body pass with refer-to processing on. It passes the template out for auditing.
        /// </summary>
        protected T GetInterpretControl<T>(ObjectContext context, Guid uid, Guid templateUid, out ListFormattingTemplate template) where T : class, ITextControl
        {
            T ret = default;
            try
            {
                template = new ListFormattingTemplateFactory(context).FindObject(templateUid);
                if (template == null)
                {
                    throw new ApplicationException("The template was not found for uid " + templateUid);
                }

                ret = Activator.CreateInstance<T>();

                ret.Create();

                Interpret(template, uid, ret, false, context, null);

                return ret;
            }
            catch (Exception)
            {
                ret?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Audits only Visit templates that qualify as a clinical summary and whose visit exists.
        /// The disclosing provider is the rendering provider when its uid is set, else the visit's
        /// provider. The audit is recorded as a paper release to the patient, dated today, and
        /// saved in the passed context.
        /// </summary>
        protected void HandleRecordDisclosureAudit(ListFormattingTemplate template, Guid uid, ObjectContext context)
        {
            if (template.RootObjectType != "Visit" || !template.QualifiesAsClinicalSummary)
                return;

            var visit = new VisitFactory(context).FindObject(uid);

            if (visit == null)
                return;

            Provider provider = visit.RenderingProviderUid != Guid.Empty ? visit.RenderingProvider : visit.Provider;
            var auditData = new cyviRix.FrameworkBO.Util.DisclosureReason.RecordDisclosureAuditCreationData(provider.PersonUid, provider.Person.Name)
            {
                DisclosureDate = NeoDate.Today,
                PatientUid = visit.PatientUid,
                DisclosedTo = visit.Patient.Person.Name,
                DisclosedToDescription = visit.Patient.Person.Name,
                DisclosureDescription = CreateDisclosureDescription(visit.Patient.Person),
                DisclosureReason = "Released to Patient",
                IsPortal = RecordDisclosureAudit.IsPortals.No,
                DisclosureMethod = RecordDisclosureAudit.DisclosureMethods.Paper,
                DisclosureType = RecordDisclosureAudit.DisclosureTypes.PatientInformation,
                RecipientType = RecordDisclosureAudit.RecipientTypes.MRNPatientRelease,
                Status = RecordDisclosureAudit.Statuss.OpenDisclosure,
                RequestedDate = NeoDate.Today,
                DocumentName = template.Name,
                VisitUid = visit.VisitUid,
                DisclosureReasonUid = SystemGuid.ListDisclosureReasonReleasedToPatient,
                DisclosureRecipientUid = visit.PatientUid,
            };

            recordDisclosureAuditCreator.CreateAudit(context, auditData);

            context.SaveChanges(true, 30);
        }

        /// <summary>
        /// Builds a one-line patient description, empty for a null person. For example, a person
        /// with a birthdate and MRN but no address gives "Patient:  &lt;full name&gt; DOB:
        /// &lt;short date&gt; MRN: &lt;number&gt;". A suffix is appended with no separator.
        /// </summary>
        private string CreateDisclosureDescription(Person person, string suffix = null)
        {
            if (person == null)
                return string.Empty;

            var sb = new System.Text.StringBuilder();
            sb.Append("Patient:  " + person.FullName);
            if (person.Address1 != null)
                sb.Append(" Address: " + person.Address1.AddressString);
            if (person.Birthdate != (DateTime?)null)
                sb.Append(" DOB: " + person.Birthdate.ToShortDateString());
            if (person.PatientPerson != null && person.PatientPerson.MedicalRecordNumber != null)
                sb.Append(" MRN: " + person.PatientPerson.MedicalRecordNumber);
            if (!string.IsNullOrEmpty(suffix))
            {
                sb.Append(suffix);
            }
            return sb.ToString();
        }

        #region special config methods

        /// <summary>
        /// Header pass that can target one section's headers and footers. It adopts inObjectContext
        /// only if no context is held, and passes the section through to ProcessTemplate.
        /// </summary>
        public void InterpretHeader(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, Guid uid, ITextControl textControl, string inpageNumberLocation, string inpageNumberStyle, bool inExcludeLogo, ObjectContext inObjectContext = null, TXTextControl.Section sectionForHeaderFooter = null)
        {
            processingHeader = true;
            excludeLogo = inExcludeLogo;
            pageNumberLocation = inpageNumberLocation;
            pageNumberStyle = inpageNumberStyle;
            if (inObjectContext != null && localContext == null)
            {
                localContext = inObjectContext;
            }
            ProcessTemplate(template, uid, textControl, null, sectionForHeaderFooter);
        }

        /// <summary>
        /// Same as the overload above, but also records an alternate root object type for the
        /// header. It always processes into the whole control, with no target section.
        /// </summary>
        public void InterpretHeader(cyviRix.Prm.BusinessObject.ListFormattingTemplate template, string rootObjectType, Guid uid, ITextControl textControl, string inpageNumberLocation, string inpageNumberStyle, bool inExcludeLogo, ObjectContext inObjectContext = null)
        {
            processingHeader = true;
            excludeLogo = inExcludeLogo;
            alternateHeaderRootType = rootObjectType;
            pageNumberLocation = inpageNumberLocation;
            pageNumberStyle = inpageNumberStyle;
            if (inObjectContext != null && localContext == null)
            {
                localContext = inObjectContext;
            }
            ProcessTemplate(template, uid, textControl);
        }

        #endregion
    }
}
