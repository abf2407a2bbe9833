/*
 * Draws a string that shrinks to fit the space its layout offers. The size comes from a fixed list
 * of font sizes, starting from the largest one no bigger than the inherited font size.
 * MeasureOverride does the fitting and stores the chosen size in ActualFontSize, and OnRender
 * later draws with that stored size. When ReferenceText is set, the reference is fitted first and
 * its size caps the starting size for Text, so Text is never fitted larger than the reference.
 * Text containing whitespace may wrap onto more lines instead of dropping below the reference
 * size.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using vsmPanel.Lib.Extensions;
namespace vsmPanel.Lib.Controls.Wpf
{
    public class FormattedTextElement : FrameworkElement
    {
        /// <summary>
        /// Must stay in ascending order: MeasureOverride binary-searches it and MeasureText walks
        /// it downward by index, so index 0 (size 6) is the smallest size fitting can pick.
        /// </summary>
        private static readonly double[] SupportedFontSizes = { 6, 7, 8, 10, 12, 16, 24, 32, 48, 64 };
        /// <summary>
        /// Affects measure as well as render because a new string has to be refitted to a font
        /// size, not just repainted.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                /* name: */ "Text",
                /* propertyType: */ typeof(string),
                /* ownerType: */ typeof(FormattedTextElement),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ string.Empty,
                    /* flags: */ FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The key is protected so only this class and subclasses can write ActualFontSize; the
        /// default 12 holds until a measure pass gets past its early return.
        /// </summary>
        protected static readonly DependencyPropertyKey ActualFontSizePropertyKey =
            DependencyProperty.RegisterReadOnly(
                /* name: */ "ActualFontSize",
                /* propertyType: */ typeof(double),
                /* ownerType: */ typeof(FormattedTextElement),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ 12d,
                    /* flags: */ FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ActualFontSizeProperty =
            FormattedTextElement.ActualFontSizePropertyKey.DependencyProperty;
        /// <summary>
        /// Reuses Block's existing TextAlignment property through AddOwner; it is flagged to affect
        /// render only.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            Block.TextAlignmentProperty.AddOwner(
                /* ownerType: */ typeof(FormattedTextElement),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ TextAlignment.Left,
                    /* flags: */ FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Reused from TextElement; when it is null no rectangle is drawn behind the text.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            TextElement.BackgroundProperty.AddOwner(
                /* ownerType: */ typeof(FormattedTextElement),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ null,
                    /* flags: */ FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Affects measure because the size fitted for the reference caps the size chosen for Text.
        /// </summary>
        public static readonly DependencyProperty ReferenceTextProperty =
            DependencyProperty.Register(
                /* name: */ "ReferenceText",
                /* propertyType: */ typeof(string),
                /* ownerType: */ typeof(FormattedTextElement),
                /* typeMetadata: */ new FrameworkPropertyMetadata(
                    /* defaultValue: */ null,
                    /* flags: */ FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsRender));
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public double ActualFontSize
        {
            get => (double)GetValue(ActualFontSizeProperty);
            protected set => SetValue(ActualFontSizePropertyKey, value);
        }
        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }
        public string ReferenceText
        {
            get => (string)GetValue(ReferenceTextProperty);
            set => SetValue(ReferenceTextProperty, value);
        }
        /// <summary>
        /// Draws with the ActualFontSize stored by the last measure pass, constrained to the
        /// arranged size; nothing is drawn when width or height is zero or the text fails the
        /// IsVisible check.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var txt = Text;
            double width = ActualWidth;
            double height = ActualHeight;
            if (txt.IsVisible() && width > 0 && height > 0)
            {
                var typeface = GetTypeface();
                var formattedText = GetFormattedText(txt, typeface, ActualFontSize);
                // Uses the same 1.1 line-height factor as MeasureOverride, so drawn lines match
                // the measured height.
                formattedText.LineHeight = ActualFontSize * 1.1;
                formattedText.MaxTextHeight = height;
                formattedText.MaxTextWidth = width;
                var background = Background;
                if (background != null)
                {
                    // Width of the laid-out text, used to size the background to the text rather
                    // than to the whole element.
                    double computedWidth = formattedText.Width;
                    Rect bounds;
                    switch (TextAlignment)
                    {
                        case TextAlignment.Left:
                            bounds = new Rect(0, 0, computedWidth, height);
                            break;
                        case TextAlignment.Right:
                            bounds = new Rect(width - computedWidth, 0, computedWidth, height);
                            break;
                        case TextAlignment.Center:
                            // Example: an element width of 200 and a text width of 80 give a
                            // rectangle from x 60 to 140, under the centered text.
                            bounds = new Rect((width - computedWidth) / 2, 0, computedWidth, height);
                            break;
                        case TextAlignment.Justify:
                            // Justified text spans the full width, so the background does too.
                            bounds = new Rect(0, 0, width, height);
                            break;
                        default:
                            bounds = new Rect(0, 0, computedWidth, height);
                            break;
                    }
                    dc.DrawRectangle(background, null, bounds);
                }
                // Alignment is applied within MaxTextWidth, so drawing at the origin still places
                // right-aligned and centered lines correctly.
                formattedText.TextAlignment = TextAlignment;
                dc.DrawText(formattedText, new Point());
            }
        }
        /// <summary>
        /// Returns the size of Text at the chosen font size and stores that size in ActualFontSize
        /// for OnRender.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var typeface = GetTypeface();
            double fontSize = TextElement.GetFontSize(this);
            var txt = Text ?? string.Empty;
            var referenceTxt = ReferenceText;
            // There is nothing to fit or no room, so the element reports zero size and
            // ActualFontSize keeps its previous value.
            if ((!txt.IsVisible() && !referenceTxt.IsVisible()) || availableSize.Width == 0 || availableSize.Height == 0)
            {
                return new Size();
            }
            FormattedText formattedText;
            // Fitting runs when at least one dimension is bounded; when both are infinite, the
            // inherited font size is used unchanged.
            if (!double.IsPositiveInfinity(availableSize.Width) || !double.IsPositiveInfinity(availableSize.Height))
            {
                // Finds the largest supported size not above the inherited one. Example: 11 is
                // absent and BinarySearch returns ~4 (12 would sit at 4), so the index becomes 3,
                // size 10. The value 12 is found at 4. A size of 5 gives ~0 and stays at 0 (size
                // 6). A size of 100 gives ~10, which becomes 9 (size 64).
                int lowerFontSizeIndex = Array.BinarySearch(SupportedFontSizes, fontSize);
                if (lowerFontSizeIndex < 0)
                {
                    lowerFontSizeIndex = ~lowerFontSizeIndex;
                    if (lowerFontSizeIndex > 0)
                    {
                        lowerFontSizeIndex--;
                    }
                }
                int lowerFontSizeIndexOfReference = lowerFontSizeIndex;
                if (referenceTxt.IsVisible())
                {
                    // The reference is fitted first, starting from the inherited size, and its
                    // result becomes the starting index for Text.
                    lowerFontSizeIndexOfReference = MeasureText(
                        referenceTxt,
                        lowerFontSizeIndex, availableSize,
                        typeface, false);
                    lowerFontSizeIndex = lowerFontSizeIndexOfReference;
                }
                lowerFontSizeIndex = MeasureText(txt, lowerFontSizeIndex, availableSize, typeface, false);
                // If Text has whitespace and had to shrink below the reference size on one line,
                // it is refitted from the reference size with wrapping allowed, and that result
                // replaces the one-line result.
                if (txt.Any(ch => char.IsWhiteSpace(ch)))
                {
                    if (lowerFontSizeIndex < lowerFontSizeIndexOfReference)
                    {
                        lowerFontSizeIndex = MeasureText(txt,
                            lowerFontSizeIndexOfReference, availableSize,
                            typeface, true);
                    }
                }
                fontSize = SupportedFontSizes[lowerFontSizeIndex];
            }
            // The final layout uses the chosen size under the real constraints, so the returned
            // size includes any wrapping.
            formattedText = GetFormattedText(txt, typeface, fontSize);
            formattedText.LineHeight = fontSize * 1.1;
            formattedText.MaxTextHeight = EnsureFinite(availableSize.Height);
            // A MaxTextWidth of 0 is FormattedText's default of no width limit, used here when the
            // width is unbounded.
            formattedText.MaxTextWidth = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            formattedText.TextAlignment = TextAlignment;
            ActualFontSize = fontSize;
            return new Size(formattedText.Width, formattedText.Height);
        }
        /// <summary>
        /// Walks from index down to 0 and returns the first, and so largest, size whose text fits
        /// every bounded dimension; an infinite dimension always counts as fitting. If no size
        /// fits, it returns 0, the smallest size.
        /// </summary>
        private int MeasureText(string text, int index, Size availableSize, Typeface typeface, bool breakAtSpaces )
        {
            for (; index >= 0; index--)
            {
                var fontSize = SupportedFontSizes[index];
                var formattedText = GetFormattedText(text, typeface, fontSize);
                if (breakAtSpaces && formattedText.Height <= availableSize.Height / 2)
                {
                    formattedText.MaxTextWidth = availableSize.Width;
                }
                if ((double.IsPositiveInfinity(availableSize.Width) || formattedText.Width <= availableSize.Width) &&
                    (double.IsPositiveInfinity(availableSize.Height) || formattedText.Height <= availableSize.Height))
                {
                    return index;
                }
            }
            return 0;
        }
        /// <summary>
        /// Built from the inherited TextElement font properties, so font settings on ancestors
        /// apply here.
        /// </summary>
        private Typeface GetTypeface() =>
            new Typeface(
                /* fontFamily: */ TextElement.GetFontFamily(this),
                /* style: */ TextElement.GetFontStyle(this),
                /* weight: */ TextElement.GetFontWeight(this),
                /* stretch: */ TextElement.GetFontStretch(this));
        /// <summary>
        /// Maps infinities to the largest finite doubles so MaxTextHeight gets a finite value; all
        /// other values pass through unchanged.
        /// </summary>
        private static double EnsureFinite(double value)
        {
            if (double.IsPositiveInfinity(value))
            {
                return double.MaxValue;
            }
            if (double.IsNegativeInfinity(value))
            {
                return double.MinValue;
            }
            return value;
        }
        /// <summary>
        /// Uses the current UI culture, this element's FlowDirection, the inherited Foreground and
        /// the element's DPI scale; trimming is off, so text is never cut with an ellipsis.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface, double fontSize) =>
            new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection, typeface, fontSize,
                TextElement.GetForeground(this), VisualTreeHelper.GetDpi(this).PixelsPerDip)
            { Trimming = TextTrimming.None };
    }
}
