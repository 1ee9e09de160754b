/*
 * Sets the status of the record disclosure audit named in a transmission's control XML. The XML is
 * parsed, the audit uid is read from its identifier, and the audit is looked up in the
 * transmission's own object context. The status is then assigned only when it differs. A null
 * transmission, empty XML, unparsed message, empty uid or missing audit all end the call without
 * change. Any exception is swallowed, and nothing is saved here.
 */
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;

namespace cyviRix.FrameworkBO.Util.DirectMail
{
    public class RecordDisclosureAuditUpdater
    {
        public void UpdateStatusFromTransmissionOutboundRecord(TransmissionOutbound transmissionOutbound, RecordDisclosureAuditBase.Statuss status)
        {
            if(transmissionOutbound == null || string.IsNullOrEmpty(transmissionOutbound.TransmissionControlXML))
            {
                return;
            }

            try
            {
                var messageControl = global::FrameworkBO.Util.DirectMail.DirectMailMessage.FromXmlString(transmissionOutbound.TransmissionControlXML);

                if (messageControl == null || messageControl.Identifier.RecordDisclosureAuditUid == Guid.Empty)
                {
                    return;
                }

                var recordDisclosureAudit = GetRecordDisclosureAudit(transmissionOutbound.Context, messageControl.Identifier.RecordDisclosureAuditUid);

                // Returning on an equal status leaves an audit already in that state untouched.
                if (recordDisclosureAudit == null || recordDisclosureAudit.Status == status)
                {
                    return;
                }


                recordDisclosureAudit.Status = status;
            }
            catch(Exception)
            { 
            }
        }

        private RecordDisclosureAudit GetRecordDisclosureAudit(ObjectContext objectContext, Guid recordDisclosureAuditUid)
        {
            // The factory is bound to the transmission's context, so the audit found is the
            // instance in that context and the assignment lands there.
            var recordDisclosureAuditFactory = new RecordDisclosureAuditFactory(objectContext);

            return recordDisclosureAuditFactory.FindObject(recordDisclosureAuditUid);
        }
    }
}
