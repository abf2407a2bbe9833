/*
 * A content control with two switches, IsScrollBox and IsScrollingDisabled, held as dependency
 * properties that default to false so styles, templates and bindings can set and read them. The
 * class itself gives neither switch any behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class ScaleOrScrollBox : ContentControl
    {
        public static readonly DependencyProperty IsScrollBoxProperty = DependencyProperty.Register("IsScrollBox", typeof(bool), typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsScrollingDisabledProperty = DependencyProperty.Register("IsScrollingDisabled", typeof(bool), typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Overriding the default style key makes WPF look up this control's template in a theme
        /// style keyed by this type instead of the ContentControl style.
        /// </summary>
        static ScaleOrScrollBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(typeof(ScaleOrScrollBox)));
        }

        public bool IsScrollBox
        {
            get { return (bool)GetValue(IsScrollBoxProperty); }
            set { SetValue(IsScrollBoxProperty, value); }
        }

        public bool IsScrollingDisabled
        {
            get { return (bool)GetValue(IsScrollingDisabledProperty); }
            set { SetValue(IsScrollingDisabledProperty, value); }
        }
    }
}
