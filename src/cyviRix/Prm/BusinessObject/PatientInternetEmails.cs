using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Patient email settings of the practice or of a provider:
    /// &lt;PatientEmails&gt;&lt;PatientEmail Name="..." FormattingTemplateUid="..." Checked="true"/&gt;...
    /// </summary>
    public class PatientInternetEmails : XmlData
    {
        public PatientInternetEmails(IEntityObject owner, string column) : base(owner, column, "PatientEmails") { }

        public IList<PatientEmail> PatientEmails => Root.Elements("PatientEmail").Select(e => new PatientEmail(e)).ToList();

        /// <summary>
        /// One setting: its name, the email template it sends, and whether it is switched on.
        /// </summary>
        public class PatientEmail
        {
            private readonly XElement element;

            public PatientEmail(XElement element)
            {
                this.element = element;
            }

            public static class Column
            {
                public const string Name = "Name";
                public const string FormattingTemplateUid = "FormattingTemplateUid";
                public const string Checked = "Checked";
            }

            public string Name => (string)element.Attribute(Column.Name);

            public Guid FormattingTemplateUid
            {
                get
                {
                    string text = (string)element.Attribute(Column.FormattingTemplateUid);
                    return string.IsNullOrEmpty(text) ? Guid.Empty : new Guid(text);
                }
            }

            public bool? Checked
            {
                get
                {
                    string text = (string)element.Attribute(Column.Checked);
                    return string.IsNullOrEmpty(text) ? (bool?)null : (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
            }

            /// <summary>
            /// True when the named value is absent.
            /// </summary>
            public bool IsDBNullValue(string column)
            {
                return string.IsNullOrEmpty((string)element.Attribute(column));
            }
        }
    }
}
