namespace cyviRix.Framework.Xml
{
    /// <summary>
    /// Base of the classes that read device data out of registry XML.
    /// </summary>
    public abstract class CyviRixlDeviceXmlExtractor
    {
    }
}
