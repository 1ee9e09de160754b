// Stand-in for the remote services the application server calls: one program that starts every remote-service stand-in on the address the server names.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Stubs.CardProc;
using Stubs.Corepoint;
using Stubs.EmailProvider;
using Stubs.MobileGateway;
using Stubs.Registration;
using Stubs.Surescripts;
using Stubs.Telehealth;

namespace StandIns
{
    /// <summary>
    /// The stand-ins program: starts every remote-service stand-in on the address its settings name
    /// (the addresses of the application server's settings and data rows), gives the mobile gateway
    /// and the coupon service their seed data from the data file, and runs until it is stopped
    /// (Ctrl+C). The registration server refuses every registration and the card gateway holds no
    /// due payment.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["DataFile"]);
            XElement data = XDocument.Load(dataFile).Root;

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };

            using (CorepointServer corepoint = new CorepointServer(new Uri(settings["CorepointUrl"]).Port).Start())
            using (RegistrationServer registration = RegistrationServer.Start(settings["RegistrationServiceUrl"]))
            using (CardGateway cardGateway = CardGateway.Start(settings["CreditCardServiceUrl"]))
            using (TelehealthServerStandIn telehealth = TelehealthServerStandIn.At(settings["TelehealthServerUrl"]))
            using (SurescriptsSpoStandIn surescripts = SurescriptsSpoStandIn.At(settings["SurescriptsSpoUrl"]))
            using (SendGridStandIn sendGrid = SendGridStandIn.At(settings["SendGridApiUrl"], settings["SendGridApiKey"]))
            using (MobileGatewayStandIn mobileGateway = MobileGatewayStandIn.At(settings["MobileGatewayUrl"], settings["MobileApiKey"]))
            {
                int offers = LoadCoupons(corepoint.Coupons, data.Element("Coupons"));
                int terms = LoadMobileGateway(mobileGateway, data.Element("MobileGateway"));

                Log("Corepoint (EKOS, Rx coupons, RTPS)", corepoint.BaseUrl + " (" + offers + " coupon offers)");
                Log("Registration server", registration.Url + " (refuses every registration)");
                Log("Card gateway", cardGateway.Url + " (no payment due)");
                Log("Telehealth server", telehealth.BaseUrl);
                Log("Surescripts onboarding (SPO)", surescripts.BaseUrl);
                Log("SendGrid", sendGrid.BaseUrl);
                Log("Mobile gateway (IMO search)", mobileGateway.BaseUrl + " (" + terms + " IMO terms)");
                Log("Stand-ins started from " + dataFile + "; Ctrl+C stops them.", null);
                stopped.WaitOne();
                Log("Stand-ins stopping.", null);
            }
            return 0;
        }

        private static void Log(string name, string address)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Console.WriteLine(address == null ? time + " " + name : time + " " + name.PadRight(36) + address);
        }

        /// <summary>The relay entries of the app servers and the IMO problem terms; returns the number of terms.</summary>
        private static int LoadMobileGateway(MobileGatewayStandIn gateway, XElement seed)
        {
            foreach (XElement appServer in seed.Elements("AppServer"))
            {
                gateway.AddAppServer((string)appServer.Attribute("ClientId"), (string)appServer.Attribute("RelayUrl"));
            }
            List<XElement> terms = seed.Elements("Term").ToList();
            foreach (XElement term in terms)
            {
                gateway.AddTerm(
                    (long)term.Attribute("LexicalCode"),
                    (string)term.Attribute("Description"),
                    (string)term.Attribute("Icd10Code"),
                    (string)term.Attribute("Icd9Code"),
                    (decimal?)term.Attribute("Raf"),
                    (string)term.Attribute("HccModelCategory"));
            }
            return terms.Count;
        }

        /// <summary>The OptimizeRx and LDM offers, each document a one-page PDF of its text; returns the number of offers.</summary>
        private static int LoadCoupons(CouponService coupons, XElement seed)
        {
            List<XElement> optimizeRxOffers = seed.Elements("OptimizeRxOffer").ToList();
            foreach (XElement offer in optimizeRxOffers)
            {
                coupons.AddOptimizeRxOffer(
                    (string)offer.Attribute("DrugCode"),
                    (string)offer.Attribute("TransactionId"),
                    (string)offer.Attribute("Bin"),
                    (string)offer.Attribute("Group"),
                    (string)offer.Attribute("Pcn"),
                    Pdf((string)offer.Attribute("Document")));
            }
            List<XElement> ldmOffers = seed.Elements("LdmOffer").ToList();
            foreach (XElement offer in ldmOffers)
            {
                LdmProgram[] programs = offer.Elements("Program")
                    .Select(program => new LdmProgram(
                        (string)program.Attribute("ProgramId"),
                        (string)program.Attribute("Description"),
                        Pdf((string)program.Attribute("Description"))))
                    .ToArray();
                coupons.AddLdmOffer((string)offer.Attribute("DrugCode"), (string)offer.Attribute("TransactionId"), programs);
            }
            return optimizeRxOffers.Count + ldmOffers.Count;
        }

        /// <summary>A one-page PDF (Letter, Helvetica) that shows one line of text (ASCII).</summary>
        private static byte[] Pdf(string text)
        {
            string line = (text ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = "BT /F1 12 Tf 72 720 Td (" + line + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int table = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(table).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
