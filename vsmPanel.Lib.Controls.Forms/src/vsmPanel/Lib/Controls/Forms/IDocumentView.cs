using System.Drawing;

namespace vsmPanel.Lib.Controls.Forms
{
	/// <summary>
	/// Base interface for all document views.
	/// </summary>
	public interface IDocumentView
	{
		#region ViewScrollPosition

		/// <summary>
		/// Get current view scroll position.
		/// </summary>
		Point ViewScrollPosition { get; }

		#endregion

		#region ViewMargin

		/// <summary>
		/// Get view margin.
		/// </summary>
		Point ViewMargin { get; }

		#endregion

		#region ViewScale

		/// <summary>
		/// Get current view scale.
		/// </summary>
		PointF ViewScale { get; }

		#endregion
	}
}
