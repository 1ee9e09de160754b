using System;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "FormattingTemplateUid")]
    public partial class ListFormattingTemplate : EntityObject
    {
        private Guid headerTemplateUid;
        private string pageNumberLocation;
        private string pageNumberStyle;

        public ListFormattingTemplate(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FormattingTemplateUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string RootObjectType { get => Get<string>(); set => Set(value); }
        public string Template { get => Get<string>(); set => Set(value); }
        public string TemplateParameters { get => Get<string>(); set => Set(value); }
        public bool QualifiesAsClinicalSummary { get => Get<bool>(); set => Set(value); }

        /// <summary>Set by ParseTemplateParameters from the TemplateParameters root attribute of that name.</summary>
        public Guid HeaderTemplateUid => headerTemplateUid;

        /// <summary>Set by ParseTemplateParameters from the TemplateParameters root attribute of that name.</summary>
        public string PageNumberLocation => pageNumberLocation;

        /// <summary>Set by ParseTemplateParameters from the TemplateParameters root attribute of that name.</summary>
        public string PageNumberStyle => pageNumberStyle;

        /// <summary>
        /// Reads HeaderTemplateUid, PageNumberLocation and PageNumberStyle from the attributes of the
        /// TemplateParameters root element. Missing or unreadable parameters leave Guid.Empty and null.
        /// </summary>
        public void ParseTemplateParameters()
        {
            headerTemplateUid = Guid.Empty;
            pageNumberLocation = null;
            pageNumberStyle = null;
            if (string.IsNullOrWhiteSpace(TemplateParameters))
                return;

            XElement root;
            try
            {
                root = XElement.Parse(TemplateParameters);
            }
            catch (XmlException)
            {
                return;
            }

            Guid uid;
            XAttribute header = root.Attribute("HeaderTemplateUid");
            if (header != null && Guid.TryParse(header.Value, out uid))
                headerTemplateUid = uid;
            pageNumberLocation = (string)root.Attribute("PageNumberLocation");
            pageNumberStyle = (string)root.Attribute("PageNumberStyle");
        }
    }

    public class ListFormattingTemplateFactory : ObjectFactory<ListFormattingTemplate>
    {
        public ListFormattingTemplateFactory(ObjectContext context) : base(context) { }
    }
}
