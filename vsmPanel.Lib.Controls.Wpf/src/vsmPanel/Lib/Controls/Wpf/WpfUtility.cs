/*
 * Static WPF helpers that convert qualified font-size strings to device-independent pixels, reach
 * the native handle behind a WindowsFormsHost through reflection, and fill a RichTextBox or
 * TextRange from text that is either RTF markup or plain text. The RichTextBox overloads and the
 * overloads without an encoding all funnel into the TextRange overload that takes one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using Lanrotor.Common.Validation;
using vsmPanel.Lib.Extensions;
using DataFormats=System.Windows.DataFormats;

namespace vsmPanel.Lib.Controls.Wpf;

public static class WpfUtility
{
    public static double GetFontSize(string qualifiedFontSize)
    {
        // FontSizeConverter reads a number with an optional unit such as px, in, cm or pt and
        // returns device-independent pixels at 96 per inch; for example "8pt" gives 8 × 96 / 72 ≈
        // 10.67.
        var converter = new FontSizeConverter();
        return (double)converter.ConvertFromInvariantString(qualifiedFontSize)!;
    }

    public static double GetFontSize(double fontSizeInDips, string qualifier)
    {
        // Rounds to a whole number first, so 10.6 with qualifier "pt" becomes "11pt" and returns
        // about 14.67.
        var fs = (int)Math.Round(fontSizeInDips);
        var qualified = $"{fs}{qualifier}";
        return GetFontSize(qualified);
    }

    public static IntPtr? GetWindowsFormsHostHandle(WindowsFormsHost host)
    {
        Contract.ArgumentNotNull(host, nameof(host));

        // Reads the host's non-public _hostContainerInternal field and then its Handle property;
        // null comes back if the field or property is not found or the container is null.
        var field = typeof(WindowsFormsHost).GetField("_hostContainerInternal",
            BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            var hostContainer = field.GetValue(host);
            if (hostContainer != null)
            {
                var property = hostContainer.GetType().GetProperty("Handle");
                if (property != null)
                {
                    return (IntPtr)property.GetValue(hostContainer, null)!;
                }
            }
        }

        return null;
    }

    public static void LoadRichText(string text, RichTextBox richTextBox, System.Text.Encoding encoding)
    {
        var range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
        LoadRichText(text, range, encoding);
    }
    
    public static void LoadRichText(string text, RichTextBox richTextBox)
    {
        LoadRichText(text, richTextBox, System.Text.Encoding.UTF8);
    }

    public static void LoadRichText(string text, TextRange range, System.Text.Encoding encoding)
    {
        if (text.IsVisible())
        {
            // Only trimmed text that begins with {\rtf, in any letter case, is parsed as RTF;
            // anything else is inserted as a single Run at the range start.
            var format = text.Trim();
            if (format.StartsWith("{\\rtf", StringComparison.InvariantCultureIgnoreCase))
            {
                using (var ms = new MemoryStream())
                {
                    using (var sw = new StreamWriter(ms))
                    {
                        sw.Write(format);
                        sw.Flush();
                        // Rewinds after writing because TextRange.Load reads from the stream's
                        // current position, which would otherwise be at the end.
                        ms.Seek(0, SeekOrigin.Begin);
                        range.Load(ms, DataFormats.Rtf);
                    }
                }
            }
            else
            {
                new Run(text, range.Start);
            }
        }
        else
        {
            // Text that fails the IsVisible check empties the range.
            range.Text = string.Empty;
        }
    }
    
    public static void LoadRichText(string text, TextRange range)
    {
        LoadRichText(text, range, System.Text.Encoding.UTF8);
    }

}
