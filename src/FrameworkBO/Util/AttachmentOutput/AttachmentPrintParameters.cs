/*
 * Builds the name/value parameters passed to the printing of an attachment or a patient-only
 * printout: "PrintedBy" footer text, "Header" text and, when a patient is given, "PatientUid".
 * Create fills footer and header only when the attachment's PrintingOptions flags ask for them,
 * and builds the header from the patient or from the attachment group's first related entry.
 * CreateWithoutAttachment always fills both keys and builds the header from the patient caption
 * plus a visit date.
 */
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System.Collections.Specialized;

namespace FrameworkBO.Util.AttachmentOutput
{
    public static class AttachmentPrintParameters
    {
        public static NameValueCollection Create(
            Attachment attachment,
            Patient patient,
            string printedByName)
        {
            var printedByField = printedByName;
            var headerField = CreateHeaderParameter(attachment, patient);

            // "PrintedBy" (the footer's text) is filled only when the FOOTER flag is set, and "Header"
            // only when the HEADER flag is set. Otherwise each key maps to an empty string rather than being
            // left out.
            var printParameters = new NameValueCollection
                                      { { "PrintedBy", IsFooterRequired(attachment) ? printedByField : string.Empty },
                                        { "Header", IsHeaderRequired(attachment) ? headerField : string.Empty } };
            // PatientUid is added only for a non-null patient, so readers using the
            // NameValueCollection indexer get null for that key otherwise.
            if (patient != null)
            {
                printParameters.Add("PatientUid", patient.PersonUid.ToString());
            }

            return printParameters;
        }

        public static NameValueCollection CreateWithoutAttachment(
            Patient patient,
            string printedByName,
            NeoDate visitDate)
        {
            var printedByField = printedByName;
            var headerField = CreateHeaderParameterForPatient(patient, visitDate);

            // Unlike Create, no PrintingOptions check is made: both keys are always filled, and no
            // PatientUid is added.
            var printParameters = new NameValueCollection { { "PrintedBy", printedByField }, { "Header", headerField } };

            return printParameters;
        }

        public static bool IsFooterRequired(Attachment attachment)
        {
            // Bitwise test that stays true whatever other flags are set, so HEADER|FOOTER counts
            // as footer required.
            return (attachment.PrintingOptions & PrintingOptions.FOOTER) == PrintingOptions.FOOTER;
        }

        public static bool IsHeaderRequired(Attachment attachment)
        {
            return (attachment.PrintingOptions & PrintingOptions.HEADER) == PrintingOptions.HEADER;
        }

        /// <summary>
        /// The patient's ReportCaption wins; only when it is null or empty does the name fall back
        /// to the first related group entry: its Person's patient caption, then the responsible
        /// party's patient caption, then the party's own caption. The service date comes from that
        /// first entry's Visit whichever source gave the name.
        /// </summary>
        private static string CreateHeaderParameter(Attachment attachment, Patient patient)
        {
            var serviceDates = string.Empty;
            var name = string.Empty;
            if (patient != null)
            {
                name = patient.ReportCaption;
            }

            if (attachment.AttachmentGroup != null)
            {
                if (attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup != null &&
                    attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup.Count > 0)
                {
                    if (attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup[0].Visit != null)
                    {
                        serviceDates = attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup[0].Visit.VisitDate.ToString("MM-dd-yyyy");
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        var partyResponsible = attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup[0].AccountResponsibleParty;
                        if (attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup[0].Person != null)
                        {
                            name = attachment.AttachmentGroup.RelAttachmentGroupAttachmentGroup[0].Person.PatientPerson.ReportCaption;
                        }
                        else if (partyResponsible != null)
                        {
                            if (partyResponsible.Person != null && partyResponsible.Person.PatientPerson != null)
                            {
                                name = partyResponsible.Person.PatientPerson.ReportCaption;
                            }
                            else
                            {
                                name = partyResponsible.ReportCaption;
                            }
                        }
                    }
                }
            }

            // For caption X and a visit, the result is "X Date of service MM-dd-yyyy"; with no
            // name it starts with the space.
            if (!string.IsNullOrEmpty(serviceDates))
            {
                name = name + " Date of service " + serviceDates;
            }

            return name;
        }

        private static string CreateHeaderParameterForPatient(Patient patient, NeoDate visitDate)
        {
            var name = string.Empty;
            if (patient != null)
            {
                name = patient.ReportCaption;
            }

            // With no visit date the header is just the caption, or empty when the patient is
            // null.
            if (visitDate.HasValue)
            {
                name = name + " vd " + visitDate.ToString("MM-dd-yyyy");
            }

            return name;
        }
    }
}
