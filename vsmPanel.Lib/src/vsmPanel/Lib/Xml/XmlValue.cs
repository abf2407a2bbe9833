using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace vsmPanel.Lib.Xml;

/// <summary>
/// An element or attribute that may be missing, as XElementExtensions returns it.
/// </summary>
public readonly struct XmlValue
{
    private readonly XElement _element;
    private readonly string _text;

    public XmlValue(XElement element)
        : this(element, element?.Value)
    {
    }

    public XmlValue(XElement element, string text)
    {
        _element = element;
        _text = text;
    }

    public XmlValue Child(string name)
    {
        return new XmlValue(_element?.Element(name));
    }

    /// <summary>
    /// The text converted to T with T's type converter in the invariant culture (ColorArgb as
    /// "AA-RR-GG-BB"), or defaultValue when the node is missing or its text does not convert.
    /// </summary>
    public T Value<T>(T defaultValue)
    {
        if (_text == null) return defaultValue;

        try
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(_text.Trim());
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is NotSupportedException)
        {
            return defaultValue;
        }
    }
}
