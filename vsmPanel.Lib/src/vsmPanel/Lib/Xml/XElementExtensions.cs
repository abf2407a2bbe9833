using System.Xml.Linq;

namespace vsmPanel.Lib.Xml;

/// <summary>
/// Null-tolerant reading of XElement trees: Child and Attrib never fail on a missing node, and
/// XmlValue.Value falls back to its default.
/// </summary>
public static class XElementExtensions
{
    public static XmlValue Child(this XElement element, string name)
    {
        return new XmlValue(element?.Element(name));
    }

    public static XmlValue Attrib(this XElement element, string name)
    {
        return new XmlValue(null, element?.Attribute(name)?.Value);
    }
}
