using System.Drawing;
using System.Drawing.Drawing2D;

namespace vsmPanel.Lib.Controls.Forms.Drawing
{
	/// <summary>
	/// Draws a selection outline as "marching ants": dashes in the given colour over a white line,
	/// shifted by a tick count, so that redrawing with a rising count makes them move.
	/// </summary>
	public class MarchingAnts
	{
		const int DashLength = 4;

		readonly Color m_clrAnts;

		public MarchingAnts(Color clrAnts)
		{
			m_clrAnts = clrAnts;
		}

		public void Draw(Graphics gph, GraphicsPath path, int nTicks)
		{
			using (Pen penBack = new Pen(Color.White))
			using (Pen penAnts = new Pen(m_clrAnts))
			{
				penAnts.DashPattern = new float[] { DashLength, DashLength };
				// The pattern repeats after one dash and one gap, so the offset wraps there.
				penAnts.DashOffset = nTicks % (2 * DashLength);
				gph.DrawPath(penBack, path);
				gph.DrawPath(penAnts, path);
			}
		}
	}
}
