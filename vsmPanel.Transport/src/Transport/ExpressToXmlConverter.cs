/*
 * Renders a record stream as indented XML text. Each container becomes an element named after its
 * content id, with iscontainer, bytelength and objectid attributes. Each leaf becomes an element
 * with a type attribute and its value as text. Convert wraps everything in a Root element, and
 * Convert_Recurse walks siblings with NextSibling, descending into containers through a scoped
 * child reader moved past the container header by Next.
 */
using System;
using System.Text;
using System.Xml;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Transport
{
  internal class ExpressException : Exception
  {
    public ExpressException(string sMessage)
      : base(sMessage)
    {
    }
  }

  public static class ExpressToXmlConverter
  {
    /// <summary>
    /// The reader must sit on the first record. The output has no XML declaration and ends with a
    /// newline after the closing Root tag.
    /// </summary>
    public static string Convert(ExpressReader reader)
    {
      var sb = new StringBuilder();
      var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true, Indent = true, IndentChars = "  " };

      using (var writer = XmlWriter.Create(sb, settings))
      {
        writer.WriteStartElement("Root");
        Convert_Recurse(reader, writer);
        writer.WriteEndElement();
        writer.WriteWhitespace(Environment.NewLine);
      }

      return sb.ToString();
    }

    /// <summary>
    /// The Eof check covers a top-level reader with less than one header left. Child readers only
    /// reach here after Next has confirmed that a full header fits.
    /// </summary>
    private static void Convert_Recurse(ExpressReader reader, XmlWriter writer)
    {
      if (reader.Eof)
        return;

      do
      {
        if (reader.IsContainer)
        {
          var child = new ExpressReader(reader);
          var name = ExpressString(child.ContentId);
          writer.WriteStartElement(name);
          writer.WriteAttributeString("iscontainer", "true");
          // bytelength is the container's whole extent, including its header record and children.
          // It is read from the child reader, which sits on the same record.
          writer.WriteAttributeString("bytelength", child.ContentLength.ToString());
          writer.WriteAttributeString("objectid", GetObjectID(child));
          if (child.Next())
          {
            Convert_Recurse(child, writer);
          }
          writer.WriteEndElement();
        }
        else
        {
          ReadAttribute(reader, writer);
        }
      } while (reader.NextSibling());
    }

    /// <summary>
    /// For example, 255 gives rsn:FF.
    /// </summary>
    private static string RsnToString(ulong rsn)
    {
      return "rsn:" + rsn.ToRsnString();
    }

    /// <summary>
    /// Identifier types other than UnsignedInteger and ObjectSerialNumber give an empty string, so
    /// the objectid attribute is still written, but empty.
    /// </summary>
    private static string GetObjectID(ExpressReader reader)
    {
      switch (reader.IdentifierType)
      {
        case EExpress.eeExpressType_UnsignedInteger:
          return reader.IdentifierAsInteger.ToString();
        case EExpress.eeExpressType_ObjectSerialNumber:
          return RsnToString(reader.IdentifierAsLong);
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Enum values without a name print as digits, which cannot start an XML name, so 4711 becomes
    /// Unknown_4711. Named values lose their prefix, so eeExpressType_Bool becomes Bool.
    /// </summary>
    private static string ExpressString(EExpress value)
    {
      var s = value.ToString();
      if (s.Length > 0 && char.IsDigit(s[0]))
        return "Unknown_" + s;
      return s.Replace("eeExpress_", string.Empty).Replace("eeExpressType_", string.Empty);
    }

    private static void ReadAttribute(ExpressReader reader, XmlWriter writer)
    {
      string strValue = null;

      // Long values are shown three ways: the raw number, that number read as a Windows FILETIME
      // in local time, and a TimeSpan of ticks, where 10000000 ticks is 00:00:01. Zero, and values
      // FromFileTime rejects as out of range, print only the number.
      Func<long, string> GetDateTimeFromLong = delegate(long value)
      {
        if (value == 0)
          return value.ToString();

        DateTime dt;
        try
        {
          dt = DateTime.FromFileTime(value);
        }
        catch (ArgumentOutOfRangeException)
        {
          return value.ToString();
        }
        var ts = TimeSpan.FromTicks(value);
        return value + " (filetime: " + dt + " | ticks: " + ts + ")";
      };

      // ByteArray and Double have no case, so strValue stays null for them.
      switch (reader.Type)
      {
        case EExpress.eeExpressType_Bool:
          strValue = reader.GetBool().ToString();
          break;
        case EExpress.eeExpressType_Byte:
          strValue = reader.GetByte().ToString();
          break;
        case EExpress.eeExpressType_RGB:
          strValue = reader.GetRgb().ToString();
          break;
        case EExpress.eeExpressType_GUID:
          strValue = reader.GetGuid().ToString();
          break;
        case EExpress.eeExpressType_Integer:
          strValue = reader.GetInteger().ToString();
          break;
        case EExpress.eeExpressType_Long:
          strValue = GetDateTimeFromLong(reader.GetLong());
          break;
        case EExpress.eeExpressType_ObjectSerialNumber:
          strValue = RsnToString(reader.GetObjectSerialNumber());
          break;
        case EExpress.eeExpressType_Point:
          strValue = reader.GetPoint().ToString();
          break;
        case EExpress.eeExpressType_Rectangle:
          strValue = reader.GetRectangle().ToString();
          break;
        case EExpress.eeExpressType_Short:
          strValue = reader.GetShort().ToString();
          break;
        case EExpress.eeExpressType_Size:
          strValue = reader.GetSize().ToString();
          break;
        case EExpress.eeExpressType_String:
          strValue = reader.GetString().ToString();
          break;
        case EExpress.eeExpressType_UnsignedByte:
          strValue = reader.GetUnsignedByte().ToString();
          break;
        case EExpress.eeExpressType_UnsignedInteger:
          strValue = reader.GetUnsignedInteger().ToString();
          break;
        case EExpress.eeExpressType_UnsignedLong:
          strValue = reader.GetUnsignedLong().ToString();
          break;
        case EExpress.eeExpressType_UnsignedShort:
          strValue = reader.GetUnsignedShort().ToString();
          break;
      }

      writer.WriteStartElement(ExpressString(reader.ContentId));
      writer.WriteAttributeString("type", ExpressString(reader.Type));
      if (strValue.IsVisible())
      {
        writer.WriteString(strValue);
      }

      writer.WriteEndElement();
    }
  }
}
