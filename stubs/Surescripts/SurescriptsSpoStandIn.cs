// Stand-in for Surescripts' Specialty Patient Onboarding (SPO) service: checks initiation requests and acknowledges them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Stubs.Http;

namespace Stubs.Surescripts
{
    /// <summary>
    /// Takes an SPOMessage (v2013101) with an SPOInitiationRequest posted to its address and answers
    /// an SPOMessage whose Body holds Status/Code 010 when the request is complete: addressed to
    /// SPOINI (or the test receiver SS1SPO), with a message id, the pharmacy's NCPDP id, the
    /// patient's name and birth date, the prescriber's NPI and the drug's NDC. A request to another
    /// receiver answers Error/Code 700, an incomplete one Error/Code 900 with the missing items.
    /// </summary>
    public sealed class SurescriptsSpoStandIn : HttpStandIn
    {
        private static readonly XNamespace Spo = "http://www.surescripts.com/messaging";
        private static readonly XNamespace Datatypes = "http://www.ncpdp.org/schema/datatypes";
        private static readonly XNamespace Transport = "http://www.ncpdp.org/schema/transport";
        private static readonly XNamespace Structures = "http://www.ncpdp.org/schema/structures";

        private SurescriptsSpoStandIn(string baseUrl)
            : base(baseUrl)
        {
        }

        /// <summary>The requests received, in order.</summary>
        public List<XDocument> Requests { get; } = new List<XDocument>();

        /// <summary>The process's SPO service at baseUrl (started on first use).</summary>
        public static SurescriptsSpoStandIn At(string baseUrl)
        {
            return Shared(baseUrl, url => new SurescriptsSpoStandIn(url));
        }

        protected override Reply Handle(HttpListenerRequest request, string[] path, string body)
        {
            XDocument message = XDocument.Parse(body);
            Requests.Add(message);
            XElement header = message.Root.Element(Spo + "Header");
            XElement initiation = message.Root.Element(Spo + "Body")?.Element(Spo + "SPOInitiationRequest");
            string receiver = (string)header?.Element(Transport + "To");
            string messageId = (string)header?.Element(Transport + "MessageID");

            if (receiver != "SPOINI" && receiver != "SS1SPO")
            {
                return Reply.Xml(Answer(messageId, "Error", "700", "Unknown receiver " + receiver + "."));
            }

            var missing = new List<string>();
            Require(missing, "MessageID", messageId);
            Require(missing, "Pharmacy NCPDPID", (string)initiation?.Element(Spo + "Pharmacy")?.Element(Structures + "Identification")?.Element(Datatypes + "NCPDPID"));
            XElement patient = initiation?.Element(Spo + "Patient");
            Require(missing, "Patient LastName", (string)patient?.Element(Structures + "Name")?.Element(Datatypes + "LastName"));
            Require(missing, "Patient DateOfBirth", (string)patient?.Element(Structures + "DateOfBirth")?.Element(Datatypes + "Date"));
            Require(missing, "Prescriber NPI", (string)initiation?.Element(Spo + "Prescriber")?.Element(Structures + "Identification")?.Element(Datatypes + "NPI"));
            Require(missing, "Drug NDC", (string)initiation?.Element(Spo + "MedicationPrescribed")?.Element(Structures + "DrugCoded")
                ?.Element(Datatypes + "ProductCode")?.Element(Datatypes + "Code"));
            if (missing.Count > 0)
            {
                return Reply.Xml(Answer(messageId, "Error", "900", "Missing: " + string.Join(", ", missing) + "."));
            }
            return Reply.Xml(Answer(messageId, "Status", "010", null));
        }

        private static void Require(List<string> missing, string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                missing.Add(name);
            }
        }

        private static string Answer(string relatesTo, string kind, string code, string description)
        {
            var outcome = new XElement(Spo + kind, new XElement(Spo + "Code", code));
            if (description != null)
            {
                outcome.Add(new XElement(Spo + "Description", description));
            }
            var answer = new XDocument(new XElement(Spo + "SPOMessage",
                new XAttribute(XNamespace.Xmlns + "spo", Spo),
                new XAttribute(XNamespace.Xmlns + "transport", Transport),
                new XElement(Spo + "Header",
                    new XElement(Transport + "To", "PRM"),
                    new XElement(Transport + "From", "SPOINI"),
                    new XElement(Transport + "MessageID", Guid.NewGuid().ToString("N")),
                    new XElement(Transport + "RelatesToMessageID", relatesTo ?? string.Empty)),
                new XElement(Spo + "Body", outcome)));
            return answer.ToString(SaveOptions.DisableFormatting);
        }
    }
}
