using System.Xml;

namespace FrameworkBO.Util.DataFormatters.ContentSourceFormatters.FormatterDtos
{
    /// <summary>
    /// What a content-source formatter writes into: the content source's writer and the prefix of
    /// its element names.
    /// </summary>
    public class FormatterInfoDto
    {
        public string prefix { get; set; }

        public XmlTextWriter writer { get; set; }
    }
}
