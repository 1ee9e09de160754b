/*
 * Plain data carriers describing who receives a summary and which formatted or CDA documents go
 * with it. A SummaryRecipientProvider holds recipient and relationship ids, a disclosure reason, a
 * Cancel flag and lists of SummaryFormattingCDADocument entries and attachment group ids; both
 * constructors leave those lists non-null and empty.
 */
using System;
using System.Collections.Generic;
using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.FNC
{
    public class SummaryFormattingCDADocument
    {
        public bool IsCDA;
        public Guid FormattingTemplateUid = Guid.Empty;
        public Guid CDASectionUid = Guid.Empty;
        /// <summary>
        /// Defaults to a fixed SystemGuid attachment type rather than empty.
        /// </summary>
        public Guid AttachmentTypeUid = SystemGuid.AttachmentType_CCDCDataExchangExport;
        public string Name;
        public Guid PatientReferralUid = Guid.Empty;
        public Guid PatientProviderRelationshipUid = Guid.Empty;
        public Guid ContainerUid = Guid.Empty;
        public string RootObjectType = string.Empty;
    }

    public class SummaryRecipientProvider
    {
        public Guid RecipientProviderUid = Guid.Empty;
        public Guid PatientProviderRelationshipUid = Guid.Empty;
        /// <summary>
        /// Defaults to the complete-chart-summary disclosure reason unless set.
        /// </summary>
        public Guid DisclosureReasonUid = SystemGuid.ListDisclosureReasonCompleteChartSummary;
        public bool IsMedicalServicesProvider;
        public List<SummaryFormattingCDADocument> FormattingCDADocumentList;
        public object BlackBoxTag;
        public List<Guid> RelAttachmentGroupUidList;
        public bool Cancel;
        
        public SummaryRecipientProvider()
        { 
            FormattingCDADocumentList = new List<SummaryFormattingCDADocument>();
            RelAttachmentGroupUidList = new List<Guid>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so both lists exist before the ids are assigned.
        /// </summary>
        public SummaryRecipientProvider(Guid recipientProviderUid, Guid patientProviderRelationshipUid, bool isMedicalServicesProvider = false)
            : this()
        {
            RecipientProviderUid = recipientProviderUid;
            PatientProviderRelationshipUid = patientProviderRelationshipUid;
            IsMedicalServicesProvider = isMedicalServicesProvider;
        }

    }
}
