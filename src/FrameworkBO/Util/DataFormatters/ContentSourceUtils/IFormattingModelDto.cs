using System.Xml.Linq;

namespace FrameworkBO.Util.DataFormatters.ContentSourceUtils
{
    /// <summary>
    /// A designer-form control read for printing: ToString gives its display text, ToXElement its
    /// XML form.
    /// </summary>
    public interface IFormattingModelDto
    {
        XElement ToXElement();
    }
}
