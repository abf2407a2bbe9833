using vsmPanel.Dom;
using vsmPanel.Lib.Base;

namespace vsmPanel.Core
{
	/// <summary>
	/// How the panel's elements are drawn within the rectangles the server gives them: inset by
	/// one pixel on every side, so that neighbouring elements stand two pixels apart.
	/// </summary>
	public sealed class VisualInterface : IVisualInterface
	{
		public IntegerPoint PanelElementMargin { get; } = new IntegerPoint( 2, 2 );

		public IntegerPoint PanelElementOffset { get; } = new IntegerPoint( 1, 1 );
	}
}
