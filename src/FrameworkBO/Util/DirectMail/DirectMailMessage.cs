using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FrameworkBO.Util.DirectMail
{
    /// <summary>
    /// The control data of an outbound Direct mail message, kept as XML in its transmission's
    /// TransmissionControlXML:
    /// &lt;DirectMailMessage&gt;&lt;Identifier&gt;&lt;RecordDisclosureAuditUid&gt;...&lt;/RecordDisclosureAuditUid&gt;&lt;/Identifier&gt;&lt;/DirectMailMessage&gt;.
    /// </summary>
    [XmlRoot("DirectMailMessage")]
    public class DirectMailMessage
    {
        /// <summary>What the message was sent for; empty uids when the XML names none.</summary>
        public MessageIdentifier Identifier { get; set; } = new MessageIdentifier();

        /// <summary>Reads the control XML; text that is not such XML throws.</summary>
        public static DirectMailMessage FromXmlString(string xml)
        {
            var serializer = new XmlSerializer(typeof(DirectMailMessage));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (DirectMailMessage)serializer.Deserialize(reader);
            }
        }

        public class MessageIdentifier
        {
            /// <summary>The disclosure audit written when the record was sent.</summary>
            public Guid RecordDisclosureAuditUid { get; set; }
        }
    }
}
