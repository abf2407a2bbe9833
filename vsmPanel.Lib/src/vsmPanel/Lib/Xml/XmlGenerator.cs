using System.Collections.Generic;
using System.Xml;

namespace vsmPanel.Lib.Xml;

/// <summary>
/// Builds an XML element tree top-down. NewElement adds a text element under the current
/// element; Enter adds an element and makes it current until the matching Leave. NewAttribute
/// sets an attribute on the element added or entered last. Finish returns the root element.
/// </summary>
public class XmlGenerator
{
    private readonly XmlDocument _document = new XmlDocument();
    private readonly Stack<XmlElement> _parents = new Stack<XmlElement>();
    private readonly XmlElement _root;
    private XmlElement _current;
    private XmlElement _last;

    public XmlGenerator(string rootName)
    {
        _root = _document.CreateElement(rootName);
        _document.AppendChild(_root);
        _current = _root;
        _last = _root;
    }

    /// <summary>
    /// A null value gives an empty element.
    /// </summary>
    public void NewElement(string name, string value)
    {
        XmlElement element = _document.CreateElement(name);
        element.InnerText = value ?? string.Empty;
        _current.AppendChild(element);
        _last = element;
    }

    public void NewAttribute(string name, string value)
    {
        _last.SetAttribute(name, value);
    }

    public void Enter(string name)
    {
        XmlElement element = _document.CreateElement(name);
        _current.AppendChild(element);
        _parents.Push(_current);
        _current = element;
        _last = element;
    }

    /// <summary>
    /// Returns to the parent of the current element, which then takes further attributes.
    /// </summary>
    public void Leave()
    {
        _current = _parents.Pop();
        _last = _current;
    }

    public XmlNode Finish()
    {
        return _root;
    }
}
