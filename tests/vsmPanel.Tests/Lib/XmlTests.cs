/*
 * Tests the XML helpers. XmlGenerator builds a document by entering and leaving elements. Child,
 * Element and Attrib read values with a fallback. StringConversion turns properties marked with
 * its Xml attribute into a string and back.
 */
using System.Xml.Linq;
using vsmPanel.Lib;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Xml;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class XmlTests
{
    [Fact]
    public void XmlGeneratorNestsEnteredElements()
    {
        var xml = new XmlGenerator("Event");
        xml.NewElement("RSN", "00000001");
        xml.Enter("Channels");
        // NewAttribute goes on the latest element written or entered: Channels here, and the
        // second Channel for index.
        xml.NewAttribute("Count", "2");
        xml.NewElement("Channel", "A");
        xml.NewElement("Channel", "B");
        xml.NewAttribute("index", "1");
        xml.Leave();
        // A null value still writes the element, as an empty start and end tag pair.
        xml.NewElement("Comment", null);

        Assert.Equal(
            "<Event><RSN>00000001</RSN><Channels Count=\"2\"><Channel>A</Channel><Channel index=\"1\">B</Channel></Channels><Comment></Comment></Event>",
            xml.Finish().OuterXml);
    }

    [Fact]
    public void ChildAndAttribFallBackToDefaults()
    {
        var xml = XElement.Parse(
            "<Map><Properties><ActiveFillColor>80-FF-00-00</ActiveFillColor></Properties>" +
            "<Button>7</Button><IsClickable>nope</IsClickable><Point X=\"1.5\" /></Map>");

        Assert.Equal(ColorArgb.FromArgb(0x80, 0xFF, 0, 0),
            xml.Child("Properties").Child("ActiveFillColor").Value(ColorArgb.Empty));
        // A missing element, a missing attribute, or a value that does not parse as the default's
        // type (such as nope for a bool) all yield the default.
        Assert.Equal(ColorArgb.White, xml.Child("Properties").Child("HilightFillColor").Value(ColorArgb.White));
        Assert.Equal(7, xml.Child("Button").Value(0));
        Assert.True(xml.Child("IsClickable").Value(true));
        Assert.Equal(1.5, xml.Element("Point").Attrib("X").Value(0.0));
        Assert.Equal(0.0, xml.Element("Point").Attrib("Y").Value(0.0));
    }

    public class XmlMarked
    {
        [StringConversion.Xml]
        public int[] Numbers { get; set; }
    }

    [Fact]
    public void StringConversionRoundTripsXmlMarkedPropertiesAndSkipsNull()
    {
        var read = new XmlMarked();
        StringConversion.ConvertFromString(read, StringConversion.ConvertToString(new XmlMarked { Numbers = new[] { 1, 2 } }), false);

        Assert.Equal(new[] { 1, 2 }, read.Numbers);
        // A null property writes nothing, giving an empty string.
        Assert.Equal("", StringConversion.ConvertToString(new XmlMarked()));
    }
}
