/*
 * Converts objects to and from XML text with the framework's XmlSerializer, creating a new
 * serializer for typeof(T) on each call. RegistrySerializer stores this text as the lines of a
 * multi-string registry value.
 */
namespace vsmPanel.Services;

using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

/// <summary>
/// Provides a generalized XmlSerializer utility.
/// </summary>
public static class XmlSerializer
{
    /// <summary>
    /// Converts the given object to a string.
    /// </summary>
    /// <typeparam name="T">Must be XmlSerializable.</typeparam>
    /// <param name="settings">Object to convert.</param>
    public static string ToXml<T>(T settings) where T : class
    {
        // Fully qualified because this class has the same name as the framework serializer.
        System.Xml.Serialization.XmlSerializer serializer =
                new System.Xml.Serialization.XmlSerializer(typeof(T));
        StringBuilder builder = new StringBuilder();
        XmlWriterSettings xmlSettings = new XmlWriterSettings();
        xmlSettings.Indent = true;
        xmlSettings.IndentChars = "  ";
        // Indented with two spaces so that each element sits on its own line; Write splits the
        // text on line breaks and TryLoad joins the lines back together.
        using (XmlWriter writer = XmlWriter.Create(builder, xmlSettings))
        {
            serializer.Serialize(writer, settings);
        }

        return builder.ToString();
    }

    public static T FromXml<T>(string xmlString) where T : class
    {
        System.Xml.Serialization.XmlSerializer serializer =
                new System.Xml.Serialization.XmlSerializer(typeof(T));

        using (StringReader sr = new StringReader(xmlString))
        {
            try
            {
                // Any failure while reading, and a result that is not a T, both give null instead
                // of an exception; TryLoad treats null as nothing loaded.
                return serializer.Deserialize(sr) as T;
            }
            catch { }
        }

        return null;
    }
}
