/*
 * Extends a page item with values a WPF view can bind to directly. Bits of Alignment become a text
 * alignment and a caption position. Whenever StyleString changes, the string is parsed into a
 * private style holder, and background text, caption visibility and background font parts are
 * published through change-notifying properties. Those properties have private setters, so
 * OnPropertyChanged is their only writer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Services;

namespace vsmPanel.PresentationBinding
{
    public class PageItemProxy : PageItem
    {
        private string _backgroundText;
        private bool _isCaptionHidden;

        private bool _hasBackgroundFont;
        private FontFamily _backgroundFontFamily;
        private FontWeight _backgroundFontWeight;
        private FontStyle _backgroundFontStyle;
        private double _backgroundFontSize;

        /// <summary>
        /// Parse target for StyleString. Its properties mirror the background and caption settings
        /// the view exposes.
        /// </summary>
        private class PageItemStyle
        {
            [DefaultValue("")]
            public string BackgroundText { get; set; }

            [DefaultValue(null)]
            public System.Drawing.Font BackgroundFont { get; set; }

            [DefaultValue(true)]
            public bool DisplayCaption { get; set; }
        }

        internal PageItemProxy(ProxyFactory factory, PanelProxy panel) 
            : base(factory, panel) {
        }

        public TextAlignment TextAlignment
        {
            get
            {
                // Uses only the low two bits: 1 gives Left, 2 gives Right, and 0 or 3 gives
                // Center. For example, 0x22 masks to 0x2 and gives Right.
                switch (Alignment & 0x3)
                {
                    case 0x1:
                        return TextAlignment.Left;
                    case 0x2:
                        return TextAlignment.Right;
                    default:
                        return TextAlignment.Center;
                }
            }
        }

        public CaptionPosition CaptionPosition
        {
            get 
            { 
                // Bit 0x20 set gives Left and clear gives Top. For example, 0x21 gives Left and
                // 0x01 gives Top.
                return ((Alignment & 0x20) == 0x0) ? CaptionPosition.Top : CaptionPosition.Left; 
            }
        }

        public string BackgroundText
        {
            get { return _backgroundText; }
            private set { SetProperty(ref _backgroundText, value); }
        }

        public bool IsCaptionHidden 
        { 
            get { return _isCaptionHidden;  }
            private set { SetProperty(ref _isCaptionHidden, value); }
        }

        public bool HasBackgroundFont
        {
            get { return _hasBackgroundFont; }
            private set { SetProperty(ref _hasBackgroundFont, value); }
        }

        public FontFamily BackgroundFontFamily
        {
            get { return _backgroundFontFamily; }
            private set { SetProperty(ref _backgroundFontFamily, value); }
        }

        public FontWeight BackgroundFontWeight
        {
            get { return _backgroundFontWeight; }
            private set { SetProperty(ref _backgroundFontWeight, value); }
        }

        public FontStyle BackgroundFontStyle
        {
            get { return _backgroundFontStyle; }
            private set { SetProperty(ref _backgroundFontStyle, value); }
        }

        public double BackgroundFontSize
        {
            get { return _backgroundFontSize; }
            private set { SetProperty(ref _backgroundFontSize, value); }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Only a StyleString change triggers reparsing; every other property goes straight to
            // the base handling.
            if (e.PropertyName == nameof(StyleString))
            {
                // A fresh holder is created on each change, so values parsed from an earlier style
                // string do not carry over into this one.
                var style = new PageItemStyle();
                StringConversion.ConvertFromString(style, StyleString, true);

                var font = style.BackgroundFont;
                if (font is not null)
                {
                    // The font is split into WPF parts: family by name, size converted from points
                    // by GetFontSize, Bold or Normal weight, and Italic or Normal style. Other
                    // font attributes are dropped.
                    BackgroundFontFamily = new FontFamily(font.FontFamily.Name);
                    BackgroundFontSize = WpfUtility.GetFontSize(font.Size, "pt");
                    BackgroundFontWeight = font.Bold ? FontWeights.Bold : FontWeights.Normal;
                    BackgroundFontStyle = font.Italic ? FontStyles.Italic : FontStyles.Normal;

                    HasBackgroundFont = true;
                }
                else
                {
                    // With no font in the style, the earlier font parts keep their values and only
                    // HasBackgroundFont changes.
                    HasBackgroundFont = false;
                }

                // Stored inverted, so a DisplayCaption of false sets IsCaptionHidden to true.
                IsCaptionHidden = !style.DisplayCaption;
                BackgroundText = style.BackgroundText;
            }

            // Base handling runs after the derived properties have been updated for the new style
            // string.
            base.OnPropertyChanged(e);
        }
    }
}
