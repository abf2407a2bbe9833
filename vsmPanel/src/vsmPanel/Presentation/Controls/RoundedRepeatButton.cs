/*
 * Adds a CornerRadius dependency property to RepeatButton so templates and styles can set or bind
 * a corner radius; it defaults to zero on every corner.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace vsmPanel.Presentation.Controls
{
	public class RoundedRepeatButton: RepeatButton
	{
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RoundedRepeatButton), new FrameworkPropertyMetadata(default(CornerRadius)));

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }
  }
}
