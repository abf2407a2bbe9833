/*
 * Turns an object's public instance fields and properties into newline-separated Name=value lines
 * and reads such text back into an object. ConvertToString walks the members by reflection. It
 * skips members marked with IgnoreAttribute and values equal to their DefaultValue. Each remaining
 * value is converted by XmlSerializer when XmlAttribute is present, otherwise by the member type's
 * TypeConverter with invariant culture, and is then escaped. ConvertFromString splits the text
 * into lines and each line at '=', finds the member by name, then unescapes, converts and assigns
 * the value. The names it assigned are collected so SetDefaultValues can fill in only the other
 * members. An optional callback can veto any member in either direction.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace vsmPanel.Lib;

/// <summary>
/// Centralizes the conversion between objects and their string representation
/// by providing reflection-based routines enabling type converters to
/// convert objects to and from string.
/// </summary>
public static class StringConversion
{
    /// <summary>
    /// Applied to properties or fields which shall be ignored
    /// by the string converter.
    /// </summary>
    [AttributeUsage((AttributeTargets.Property | AttributeTargets.Field))]
    public class IgnoreAttribute
        : Attribute
    {
    }

    /// <summary>
    /// Specifies that the object shall be converted using the
    /// Xml serialization mechanism.
    /// </summary>
    [AttributeUsage((AttributeTargets.Property | AttributeTargets.Field))]
    public class XmlAttribute
        : Attribute
    {
    }

    /// <summary>
    /// Optional callback interface for member conversion confirmation when
    /// converting an object to or from string.
    /// </summary>
    public delegate bool ConfirmMemberConversionCallback(string sMemberName, MemberTypes eMemberType);

    /// <summary>
    /// Replaces each platform newline and each '=' with a marker, so a value cannot break the
    /// one-line-per-member layout or the split at '=' in ConvertFromString; for example "a=b"
    /// becomes "a§eq§b".
    /// </summary>
    private static string EscapeString(string sString)
    {
        return sString.Replace(System.Environment.NewLine, "§br§").Replace("=", "§eq§");
    }

    /// <summary>
    /// Reverses EscapeString by turning the markers back into a newline and '='.
    /// </summary>
    private static string UnescapeString(string sString)
    {
        return sString.Replace("§br§", System.Environment.NewLine).Replace("§eq§", "=");
    }


    /// <summary>
    /// Produces the text for one member value. In the XML branch the serializer is built for the
    /// runtime type of the value, not the declared member type.
    /// </summary>
    private static string ConvertObjectToString(object oValue, bool bXml, System.ComponentModel.TypeConverter oConverter)
    {
        if (bXml)
        {
            if (oValue == null)
            {
                // Callers treat a null result as "write no line for this member".
                return null;
            }
            XmlSerializer oSerializer = new XmlSerializer(oValue.GetType());
            StringBuilder oStringBuilder = new StringBuilder();
            XmlWriter oXmlWriter = System.Xml.XmlWriter.Create(oStringBuilder);
            oSerializer.Serialize(oXmlWriter, oValue);
            // Closing the writer flushes any buffered output into the StringBuilder before it is
            // read.
            oXmlWriter.Close();

            return oStringBuilder.ToString();
        }
        else
        {
            // Invariant culture keeps numbers and dates independent of the current locale,
            // matching ConvertFromInvariantString on the way back.
            return oConverter.ConvertToInvariantString(oValue);
        }
    }


    /// <summary>
    /// Inverse of ConvertObjectToString. The XML branch deserializes into the declared type
    /// tTarget, while the converter branch unescapes sSource itself before converting.
    /// </summary>
    private static object ConvertStringToObject(string sSource, bool bXml, System.ComponentModel.TypeConverter oConverter, Type tTarget)
    {
        if (bXml)
        {
            XmlSerializer oSerializer = new XmlSerializer(tTarget);
            System.IO.TextReader oReader = new System.IO.StringReader(sSource);

            return oSerializer.Deserialize(oReader);
        }
        else
        {
            return oConverter.ConvertFromInvariantString(UnescapeString(sSource));
        }
    }


    /// <summary>
    /// Returns "Name=escapedValue" for a property, or null when the property is skipped for any
    /// reason.
    /// </summary>
    private static string ConvertPropertyToString(System.Reflection.PropertyInfo oProperty, object oSource)
    {
        if (System.Attribute.GetCustomAttribute(oProperty, typeof(IgnoreAttribute), true) == null)
        {
            System.Reflection.MethodInfo oGetMethod = oProperty.GetGetMethod();

            // Only properties with both a public getter and a public setter are written, so a
            // property that could not be set back never appears in the output.
            if (oGetMethod != null && oProperty.GetSetMethod() != null)
            {
                object value = oGetMethod.Invoke(oSource, new object[] { });
                DefaultValueAttribute defValue = System.Attribute.GetCustomAttribute(oProperty, typeof(DefaultValueAttribute), true) as DefaultValueAttribute;
                // A line is written when there is no DefaultValue, when the default is null, or
                // when the value differs from it. For example, with DefaultValue(5) and a current
                // value of 5 no line is written, and reading back with bSetDefaultValues restores
                // 5.
                if (defValue == null || defValue.Value == null || !defValue.Value.Equals(value))
                {
                    string valueAsString = null;
                    if (System.Attribute.GetCustomAttribute(oProperty, typeof(XmlAttribute)) != null)
                    {
                        // A null value yields no string, so an XML member holding null is not
                        // written.
                        valueAsString = ConvertObjectToString(value, true, null);
                    }
                    else
                    {
                        // The converter must handle strings in both directions so the written text
                        // can be read again; otherwise the property produces no line.
                        System.ComponentModel.TypeConverter oConverter = System.ComponentModel.TypeDescriptor.GetConverter(oProperty.PropertyType);
                        if (oConverter != null && oConverter.CanConvertTo(typeof(string)) && oConverter.CanConvertFrom(typeof(string)))
                        {
                            valueAsString = ConvertObjectToString(value, false, oConverter);
                        }
                    }
                    if (valueAsString != null)
                    {
                        return oProperty.Name + "=" + EscapeString(valueAsString);
                    }
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Field counterpart of ConvertPropertyToString with the same Ignore, DefaultValue, XML and
    /// converter rules, but without the accessor check.
    /// </summary>
    private static string ConvertFieldToString(System.Reflection.FieldInfo oField, object oSource)
    {
        if (System.Attribute.GetCustomAttribute(oField, typeof(StringConversion.IgnoreAttribute), true) == null)
        {
            object value = oField.GetValue(oSource);
            DefaultValueAttribute defValue = System.Attribute.GetCustomAttribute(oField, typeof(DefaultValueAttribute), true) as DefaultValueAttribute;
            if (defValue == null || defValue.Value == null || !defValue.Value.Equals(value))
            {
                string valueAsString = null;
                if (System.Attribute.GetCustomAttribute(oField, typeof(StringConversion.XmlAttribute)) != null)
                {
                    valueAsString = ConvertObjectToString(value, true, null);
                }
                else
                {
                    System.ComponentModel.TypeConverter oConverter = System.ComponentModel.TypeDescriptor.GetConverter(oField.FieldType);
                    if (oConverter != null && oConverter.CanConvertTo(typeof(string)) && oConverter.CanConvertFrom(typeof(string)))
                    {
                        valueAsString = ConvertObjectToString(value, false, oConverter);
                    }
                }
                if (valueAsString != null)
                {
                    return oField.Name + "=" + EscapeString(valueAsString);
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Returns true only when the setter ran without throwing. Any exception from conversion or
    /// from the setter is swallowed and reported as false, so ConvertFromString does not record the
    /// member as assigned.
    /// </summary>
    private static bool ConvertPropertyFromString(System.Reflection.PropertyInfo oProperty, string sValue, object oTarget)
    {
        System.Reflection.MethodInfo oSetMethod = oProperty.GetSetMethod();

        if (oSetMethod != null)
        {
            object value = null;

            try
            {
                if (System.Attribute.GetCustomAttribute(oProperty, typeof(StringConversion.XmlAttribute)) != null)
                {
                    value = ConvertStringToObject(UnescapeString(sValue), true, null, oProperty.PropertyType);
                }
                else
                {
                    System.ComponentModel.TypeConverter oConverter = System.ComponentModel.TypeDescriptor.GetConverter(oProperty.PropertyType);
                    // For the literal "(none)", or when the converter cannot read strings, value
                    // stays null and the setter is still invoked with null.
                    if (oConverter != null && oConverter.CanConvertFrom(typeof(string)) && sValue != "(none)")
                    {
                        value = ConvertStringToObject(UnescapeString(sValue), false, oConverter, oProperty.PropertyType);
                    }
                }

                // The setter is called with a single argument.
                oSetMethod.Invoke(oTarget, new object[] { value });
                return true;
            }
            catch (Exception) { }
        }

        return false;
    }


    /// <summary>
    /// Field counterpart of ConvertPropertyFromString. Any exception gives false, and "(none)"
    /// assigns null in the same way.
    /// </summary>
    private static bool ConvertFieldFromString(System.Reflection.FieldInfo oField, string sValue, object oTarget)
    {
        object value = null;

        try
        {
            if (System.Attribute.GetCustomAttribute(oField, typeof(StringConversion.XmlAttribute)) != null)
            {
                // As in the property path, XML field values are unescaped before deserializing.
                value = ConvertStringToObject(UnescapeString(sValue), true, null, oField.FieldType);
            }
            else
            {
                System.ComponentModel.TypeConverter oConverter = System.ComponentModel.TypeDescriptor.GetConverter(oField.FieldType);
                if (oConverter != null && oConverter.CanConvertFrom(typeof(string)) && sValue != "(none)")
                {
                    value = ConvertStringToObject(UnescapeString(sValue), false, oConverter, oField.FieldType);
                }
            }

            oField.SetValue(oTarget, value);
            return true;
        }
        catch(Exception) { }

        return false;
    }


    /// <summary>
    /// Assigns its DefaultValue to each public instance property or field that has one, is not
    /// marked with IgnoreAttribute and is not flagged true in dicExcludeMembers. Properties without
    /// a public setter are left unchanged.
    /// </summary>
    private static void SetDefaultValues(object oInstance, System.Collections.Generic.IDictionary<string, bool> dicExcludeMembers)
    {
        MemberInfo[] members = oInstance.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
        foreach (MemberInfo member in members)
        {
            if (System.Attribute.GetCustomAttribute(member, typeof(StringConversion.IgnoreAttribute), true) == null)
            {
                // A member is excluded only when it is present in the dictionary and its flag is
                // true.
                if (!(dicExcludeMembers.ContainsKey(member.Name) && dicExcludeMembers[member.Name]))
                {
                    DefaultValueAttribute defValue = System.Attribute.GetCustomAttribute(member, typeof(DefaultValueAttribute), true) as DefaultValueAttribute;
                    if (defValue != null)
                    {
                        if (member.MemberType == MemberTypes.Property)
                        {
                            System.Reflection.MethodInfo oSetMethod = ((PropertyInfo)member).GetSetMethod();
                            if (oSetMethod != null)
                            {
                                oSetMethod.Invoke(oInstance, new object[] { defValue.Value });
                            }
                        }
                        else if (member.MemberType == MemberTypes.Field)
                        {
                            ((FieldInfo)member).SetValue(oInstance, defValue.Value);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Convert an object to its string representation using a callback
    /// interface for confirmation.
    /// </summary>
    /// <param name="oSource">Object to convert.</param>
    /// <param name="fnCallback">Callback function for confirmation of members
    /// to convert.</param>
    /// <returns>String representation of the object.</returns>
    public static string ConvertToString(object oSource, ConfirmMemberConversionCallback fnCallback)
    {
        StringBuilder oContent = new StringBuilder();

        // process all public instance members
        MemberInfo[] members = oSource.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
        // Members arrive in the order GetMembers returns them, which fixes the order of the output
        // lines.
        foreach (MemberInfo member in members)
        {
            string line = null;
            bool bConvert = true;

            // The callback receives the member name and kind. Returning false leaves the member
            // out of the output completely.
            if (fnCallback != null)
            {
                bConvert = fnCallback(member.Name, member.MemberType);
            }

            if (bConvert)
            {
                // Only properties and fields produce lines; methods, events and other members are
                // passed over.
                if (member.MemberType == MemberTypes.Property)
                {
                    line = ConvertPropertyToString((System.Reflection.PropertyInfo)member, oSource);
                }
                else if (member.MemberType == MemberTypes.Field)
                {
                    line = ConvertFieldToString((System.Reflection.FieldInfo)member, oSource);
                }
            }

            if (line != null)
            {
                oContent.AppendLine(line);
            }
        }

        // Trim removes the newline added after the last line. An object with nothing to write
        // yields an empty string.
        return oContent.ToString().Trim();
    }

    /// <summary>
    /// Convert an object to its string representation.
    /// </summary>
    /// <param name="oSource">Object to convert.</param>
    /// <returns>String representation of the object.</returns>
    public static string ConvertToString(object oSource)
    {
        return ConvertToString(oSource, null);
    }


    /// <summary>
    /// Convert an object from a string representation.
    /// </summary>
    /// <param name="oTarget">Object to set.</param>
    /// <param name="sSource">Value as string.</param>
    /// <param name="bSetDefaultValues">Specifies wether default values
    /// are to be set.</param>
    /// <param name="fnCallback">Callback function for confirmation of members
    /// to convert.</param>
    public static void ConvertFromString(object oTarget, string sSource, bool bSetDefaultValues, ConfirmMemberConversionCallback fnCallback)
    {
        // Only the platform newline separates entries, and empty lines are dropped.
        string[] lines = sSource.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        System.Collections.Generic.IDictionary<string, bool> dicAssignedMembers = new System.Collections.Generic.Dictionary<string, bool>();

        foreach (string line in lines)
        {
            // Because escaped values contain no '=', a well-formed line splits into exactly two
            // parts, for example "Width=10" into "Width" and "10". A line with no '=' or with more
            // than one is ignored.
            string[] assignment = line.Split(new char[] { '=' });
            if (assignment.Length == 2)
            {
                string valueName = assignment[0].Trim();
                string value = assignment[1].Trim();

                // The lookup is by exact name among public instance fields and properties. Names
                // that match nothing are ignored.
                MemberInfo[] member = oTarget.GetType().GetMember(valueName, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance);
                if (member != null && member.Length > 0)
                {
                    bool bConvert = true;

                    if (fnCallback != null)
                    {
                        bConvert = fnCallback(member[0].Name, member[0].MemberType);
                    }

                    if (bConvert)
                    {
                        if (member[0].MemberType == MemberTypes.Property)
                        {
                            // bConvert is reused here and holds the success flag of the
                            // assignment.
                            bConvert = ConvertPropertyFromString((System.Reflection.PropertyInfo)member[0], value, oTarget);
                        }
                        else if (member[0].MemberType == MemberTypes.Field)
                        {
                            bConvert = ConvertFieldFromString((System.Reflection.FieldInfo)member[0], value, oTarget);
                        }
                        if (bConvert)
                        {
                            // Recording the name stops SetDefaultValues from overwriting the value
                            // just read.
                            dicAssignedMembers.Add(member[0].Name, true);
                        }
                    }
                }
            }
        }

        // Defaults are applied last, so they only reach members that no line assigned
        // successfully.
        if (bSetDefaultValues)
        {
            SetDefaultValues(oTarget, dicAssignedMembers);
        }
    }

    /// <summary>
    /// Convert an object from a string representation.
    /// </summary>
    /// <param name="oTarget">Object to set.</param>
    /// <param name="sSource">Value as string.</param>
    /// <param name="bSetDefaultValues">Specifies wether default values
    /// are to be set.</param>
    public static void ConvertFromString(object oTarget, string sSource, bool bSetDefaultValues)
    {
        ConvertFromString(oTarget, sSource, bSetDefaultValues, null);
    }

    /// <summary>
    /// Convert an object from a string representation.
    /// </summary>
    /// <param name="oTarget">Object to set.</param>
    /// <param name="sSource">Value as string.</param>
    public static void ConvertFromString(object oTarget, string sSource)
    {
        // Same as the three-argument overload with default values off and no confirmation
        // callback.
        ConvertFromString(oTarget, sSource, false, null);
    }
}
