/*
 * Carries four System.Xml references together as one object and contains no logic of its own.
 */
using System.Xml;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos
{
    public class XmlInformationDto
    {
        public XmlNode userDataNode { get; set; }
        public XmlDocument userData { get; set; }
        public XmlNode field { get; set; }
        public XmlElement formData { get; set; }
    }

}
