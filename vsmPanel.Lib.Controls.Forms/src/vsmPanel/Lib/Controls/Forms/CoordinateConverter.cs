/*
 * Maps between view pixels and document units using the scale, scroll position and margin read
 * from an IDocumentView on every call, so results follow later changes to the view.
 */
using System.Drawing;

namespace vsmPanel.Lib.Controls.Forms
{
	public class CoordinateConverter
	{
		IDocumentView m_oView;

		public CoordinateConverter(IDocumentView oView) 
		{
			m_oView = oView;
		}

		public int ViewToDocumentX(int nX) 
		{
			// Inverse of DocumentToViewX: subtract scroll and margin, divide by scale, then add
			// 0.5 before truncation; nX 250, scroll -50, margin 10 and scale 2 give
			// (250+50-10)/2+0.5 = 145.5, so 145.
			return (int)((nX - m_oView.ViewScrollPosition.X - m_oView.ViewMargin.X) / m_oView.ViewScale.X + 0.5f);
		}

		public int ViewToDocumentY(int nY) 
		{
			return (int)((nY - m_oView.ViewScrollPosition.Y - m_oView.ViewMargin.Y) / m_oView.ViewScale.Y + 0.5f);
		}

		public Point ViewToDocument(Point ptPoint)
		{
			return new Point(ViewToDocumentX(ptPoint.X), ViewToDocumentY(ptPoint.Y));
		}

		public Size ViewToDocument(Size size) 
		{
			// Sizes ignore scroll and margin, since only a point's position is shifted by them.
			size.Width  = (int)(size.Width  / m_oView.ViewScale.X + 0.5f);
			size.Height = (int)(size.Height / m_oView.ViewScale.Y + 0.5f);
			return size;
		}

		public Rectangle ViewToDocument(Rectangle rcRect) 
		{
			rcRect.Location = ViewToDocument(rcRect.Location);
			rcRect.Size = ViewToDocument(rcRect.Size);
			return rcRect;
		}


		public int DocumentToViewX(int nX) 
		{
			return (int)(nX * m_oView.ViewScale.X + m_oView.ViewScrollPosition.X + m_oView.ViewMargin.X + 0.5f);
		}

		public int DocumentToViewY(int nY) 
		{
			return (int)(nY * m_oView.ViewScale.Y + m_oView.ViewScrollPosition.Y + m_oView.ViewMargin.Y + 0.5f);
		}

		public Point DocumentToView(Point ptPoint)
		{
			return new Point(DocumentToViewX(ptPoint.X), DocumentToViewY(ptPoint.Y));
		}

		public Size DocumentToView(Size size) 
		{
			size.Width  = (int)(size.Width  * m_oView.ViewScale.X + 0.5f);
			size.Height = (int)(size.Height * m_oView.ViewScale.Y + 0.5);
			return size;
		}

		public Rectangle DocumentToView(Rectangle rcRect) 
		{
			rcRect.Location = DocumentToView(rcRect.Location);
			rcRect.Size = DocumentToView(rcRect.Size);
			return rcRect;
		}
    }
}
