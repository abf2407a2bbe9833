namespace vsmPanel.Layout;

using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.FSharp.Core;

static partial class WpfEmitter
{
    /// <summary>
    /// Parser from text to GridLength, exposed as an F# function so F# code can call it directly;
    /// its converter counterpart sits below.
    /// </summary>
    internal static readonly FSharpFunc<string, GridLength> parseGridLength =
        ImplHelpers.ParseGridLengthFunc.Instance;

    /// <summary>
/// Global <see cref="TypeConverter"/> for <see cref="GridLength"/>.
/// </summary>
    internal static readonly TypeConverter gridLengthConverter =
        TypeDescriptor.GetConverter(typeof(GridLength));

    /// <summary>
    /// Text-to-Thickness parser as an F# function value, paired with thicknessConverter below.
    /// </summary>
    internal static readonly FSharpFunc<string, Thickness> parseThickness =
        ImplHelpers.ParseThicknessFunc.Instance;

    /// <summary>
/// Global <see cref="TypeConverter"/> for <see cref="Thickness"/>.
/// </summary>
    internal static readonly TypeConverter thicknessConverter =
        TypeDescriptor.GetConverter(typeof(Thickness));

    internal static readonly FSharpFunc<string, FontWeight> parseFontWeight =
        ImplHelpers.ParseFontWeightFunc.Instance;

    /// <summary>
/// Global <see cref="FontWeightConverter"/> for <see cref="FontWeight"/>.
/// </summary>
    internal static readonly FontWeightConverter fontWeightConverter =
        new FontWeightConverter();

    /// <summary>
    /// Text-to-FontStyle parser as an F# function value, paired with fontStyleConverter below.
    /// </summary>
    internal static readonly FSharpFunc<string, FontStyle> parseFontStyle =
        ImplHelpers.ParseFontStyleFunc.Instance;

    /// <summary>
/// Global <see cref="FontStyleConverter"/> for <see cref="FontStyle"/>.
/// </summary>
    internal static readonly FontStyleConverter fontStyleConverter =
        new FontStyleConverter();

    internal static readonly FSharpFunc<string, Brush> parseBrush =
        ImplHelpers.ParseBrushFunc.Instance;

    /// <summary>
/// Global <see cref="BrushConverter"/> for <see cref="Brush"/>.
/// </summary>
    internal static readonly BrushConverter brushConverter = new System.Windows.Media.BrushConverter();

    /// <summary>
    /// Zero on all four sides, the margin used when none is given.
    /// </summary>
    internal static readonly Thickness defaultPadding =
        new Thickness(0);

    /// <summary>
    /// Only the right edge is one unit thick; the left, top and bottom edges stay zero.
    /// </summary>
    internal static readonly Thickness rightMargin =
        new Thickness(0, 0, 1, 0);

    /// <summary>
    /// Only the left edge is one unit thick; the top, right and bottom edges stay zero.
    /// </summary>
    internal static readonly Thickness leftMargin =
        new Thickness(1, 0, 0, 0);
}
