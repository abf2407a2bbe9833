/*
 * Names the four color channels, with red through alpha numbered 0 to 3.
 */
namespace vsmPanel.Lib.Controls.Wpf.ColorPicker
{
	public enum ColorChannel
	{
		Red = 0,
		Green = 1,
		Blue = 2,
		Alpha = 3
	}
}
