/*
 * Draws and drives an integer slider between Min and Max, horizontal or vertical, with a draggable
 * tracker, optional increment and decrement images, and legend ticks with labels. Geometry flows
 * one way: AdjustTrackerSize sizes the tracker from the client area, GetBarRect places the bar
 * around it, and GetValuePos and GetTrackerRect map values onto that bar for painting and hit
 * testing. Pressing on the tracker starts tracking: the mouse is captured, moves update an
 * in-progress value snapped to Step, and a 60 ms timer reports that value with IsTracking set.
 * Mouse up commits it and raises a final notification, while a click beside the tracker moves the
 * value by IncDecStep through Value.
 */
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Forms.Drawing;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace vsmPanel.Presentation.WindowsForms
{
	/// <summary>
	/// This class provides a volume slider with discrete values 
	/// </summary>
	public class Slider : Control
	{
		/// <summary>
		/// While set, the Value setter still stores and redraws but raises nothing; mouse-up and
		/// timer notifications call OnValueChanged directly and are not muted.
		/// </summary>
		private bool m_bSuspendValueChanged = false;

		/// <summary>
		/// Raised when the user changes the value
		/// </summary>
		public event EventHandler<ValueChangedArgs> ValueChanged
						{
			// Handlers live in ValueChangedWeakEvent, so subscribing here or through that public
			// field reaches the same list.
			add { this.ValueChangedWeakEvent.Add(value); }
			remove { this.ValueChangedWeakEvent.Remove(value); }
						}

		/// <summary>
		/// Every notification path (Value setter, ResumeValueChanged, mouse up, timer tick) funnels
		/// through here, so an override sees all of them.
		/// </summary>
		protected virtual void OnValueChanged( ValueChangedArgs oArgs )
						{
			this.ValueChangedWeakEvent.Raise( this, oArgs );
						}

		public void SuspendValueChanged()
						{
			m_bSuspendValueChanged = true;
						}

		/// <summary>
		/// With bRaise true one notification carries the committed value, the tracking flag and the
		/// in-progress value, letting a caller batch several Value changes made while suspended.
		/// </summary>
		public void ResumeValueChanged( bool bRaise )
						{
			m_bSuspendValueChanged = false;

			if( bRaise )
												{
				OnValueChanged( new ValueChangedArgs( m_nValue, m_bTracking, m_nCurrentValue ) );
												}
						}

		#region Event Arguments
		/// <summary>
		/// On a commit IsTracking is false and TrackValue is 0; during a drag IsTracking is true,
		/// Value is still the committed value and TrackValue is the dragged one.
		/// </summary>
		public class ValueChangedArgs : EventArgs
		{
			public readonly bool IsTracking;
			public readonly int Value;
			public readonly int TrackValue;

			public ValueChangedArgs( int nValue, bool bTracking, int nTrackValue )
			{
				this.Value = nValue;
				this.IsTracking = bTracking;
				this.TrackValue = nTrackValue;
			}
		}
		#endregion Event Arguments

		/// <summary>
		/// Dispose clears this list, so no handler is called after the control is disposed.
		/// </summary>
		public readonly WeakEvent<ValueChangedArgs> ValueChangedWeakEvent = new WeakEvent<ValueChangedArgs>();

		#region Form Handling
		public Slider()
		{
			InternalConstruct();
		}

		/// <summary>
		/// Performs common construction functions.
		/// </summary>
		private void InternalConstruct()
		{
			// OnPaint fills the whole client area before drawing, so double buffering keeps that
			// from flickering.
			this.DoubleBuffered = true;
			this.SetStyle( ControlStyles.SupportsTransparentBackColor, true );
			// The timer must exist before DoMouseDown can start it; AdjustTrackerSize then builds
			// the tracker bitmaps for the initial client size.
			InitializeComponent();

			AdjustTrackerSize();
		}
		#endregion Form Handling

	  #region Drawing/Painting
		/// <summary>
		/// Performs OnPaint()
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			// Layers are painted in order background, bar, tracker, legend; the tracker sits at
			// the dragged value while tracking, otherwise at the committed value.
			Rectangle rcClip = ClientRectangle;
			Graphics g = e.Graphics;

			using( Brush brushBack = new SolidBrush( BackColor ) )
			{
				g.FillRectangle( brushBack, rcClip );

				PaintBar( g, GetBarRect() );
				Rectangle rcTracker = GetTrackerRect( m_bTracking ? m_nCurrentValue : m_nValue );
				// Partial invalidations from DoMouseMove cover only old and new tracker
				// rectangles, so the tracker is skipped when it lies outside the repainted area.
				if( rcTracker.IntersectsWith( e.ClipRectangle ) )
				{
					PaintTracker( g, rcTracker );
				}

				if( !m_bHideLegend )
				{
					PaintDots( g );
				}
			}
		}

		/// <summary>
		/// Paints the slider bar
		/// </summary>
		private void PaintBar( Graphics g, Rectangle rcBar )
		{
			// Both the brush and the pen are disposed at the end of the method.
			Brush brushBar = new SolidBrush( m_clrBar );
			Pen penBar = new Pen( brushBar );
			int nLeft;
			Size size = this.ClientSize;

			if( m_bVertical )
			{
				// The images appear only when both buttons fit with 10 pixels to spare; with 23
				// pixel buttons the height must exceed 56. GetBarRect applies the same test to
				// shrink the bar, so both conditions must stay identical.
				if( m_bShowIncDec && size.Height > m_sizeUpDownButton.Height * 2 + 10 )
				{
					nLeft = rcBar.X + (rcBar.Width - m_sizeUpDownButton.Width) / 2;

					// Increment sits at the top and decrement at the bottom, matching
					// DoMouseClick, where a click above the tracker raises the value.
					g.DrawImageUnscaled( Images.Increment, nLeft, 1 );
					g.DrawImageUnscaled( Images.Decrement, nLeft, size.Height - m_sizeUpDownButton.Height );
				}

				if( IsSlim)
				{
					// The split follows CurrentValue, so the two colors move with the tracker
					// during a drag.
					int nValuePos = GetValuePos( CurrentValue );
					Rectangle rect = rcBar;
					// The fill rectangle is inset by one pixel on every side, then extended one
					// pixel downward.
					rect.Inflate( -1, -1 );
					rect.Height += 1;

					// Upper Portion
					using( var brush = new SolidBrush( m_clrUpperBar ) )
						g.FillRectangle( brush, rect.X, rect.Y, rect.Width, nValuePos - rect.Y );

					using( var brush = new SolidBrush( m_clrLowerBar ) )
						g.FillRectangle( brush, rect.X, nValuePos, rect.Width, rect.Bottom - nValuePos );
				}
				else
				{
					// The bar is grown 4 pixels at each end before end caps are drawn just outside
					// it; the grown rectangle is also what the fill or bitmap below covers.
					rcBar.Inflate( 0, 4 );
					g.DrawLine( penBar, rcBar.X + 1, rcBar.Y - 1, rcBar.Right - 2, rcBar.Y - 1 );
					g.DrawLine( penBar, rcBar.X + 1, rcBar.Bottom, rcBar.Right - 2, rcBar.Bottom );
				}
			}
			else
			{
				// Horizontal bars grow 4 pixels left and right, and the end caps are drawn at X -
				// 1 and Right.
				rcBar.Inflate( 4, 0 );
				if( m_bShowIncDec && size.Width > m_sizeUpDownButton.Width * 2 + 10 )
				{
					nLeft = rcBar.Y + (rcBar.Height - m_sizeUpDownButton.Height) / 2;

					g.DrawImageUnscaled( Images.Decrement, 1, nLeft );
					g.DrawImageUnscaled( Images.Increment, size.Width - m_sizeUpDownButton.Width, nLeft );
				}
				g.DrawLine( penBar, rcBar.X - 1, rcBar.Y + 1, rcBar.X - 1, rcBar.Bottom - 2 );
				g.DrawLine( penBar, rcBar.Right, rcBar.Y + 1, rcBar.Right, rcBar.Bottom - 2 );
			}

			// Paint the actual slider bar
			if( m_bmBar != null)
			{
				// The bitmap built by AdjustBarWidth is drawn at its natural size at the bar's
				// top-left corner; without one the bar is filled with BarColor.
				g.DrawImageUnscaled( m_bmBar, rcBar );
			}
			else
			{
				g.FillRectangle( brushBar, rcBar );
			}
			penBar.Dispose();
			brushBar.Dispose();
		}

		/// <summary>
		/// Paints the tracker
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rcTracker"></param>
		private void PaintTracker( Graphics g, Rectangle rcTracker )
		{
			Brush brushTracker;
			// The two center-line pens take contrasting colors, chosen by whether ForeColor is
			// light, so the line stays visible on any tracker color.
			Pen penOutline = new Pen( Color.FromArgb( 32, this.ForeColor ) );
			Pen penTarget1 = new Pen( Color.FromArgb( 192, UiTools.IsLightColor( this.ForeColor ) ? Color.Black : Color.White ) );
			Pen penTarget2 = new Pen( Color.FromArgb( 48, UiTools.IsLightColor( this.ForeColor ) ? Color.White : Color.Black ) );

			if( IsSlim)
			{
				// Slim tracker is transparent when tracking, so that it doesn't block the value
				brushTracker = new SolidBrush( Color.FromArgb( IsTracking ? 128 : 255, this.ForeColor ) );
			}
			else
			{
				// The non-slim tracker fill is always half transparent.
				brushTracker = new SolidBrush( Color.FromArgb( 128, this.ForeColor ) );
			}

			Rectangle rcTmp = rcTracker;
			// The fill is inset one pixel so the outline drawn later stays on its own pixel row.
			rcTmp.Inflate( -1, -1 );
			g.FillRectangle( brushTracker, rcTmp );

			if( m_bVertical )
			{
				int nLineY = rcTracker.Y + (rcTracker.Height / 2);
				// The center line runs 3 pixels in from one edge and 4 from the other; the second
				// line one pixel above gives a two-tone mark.
				g.DrawLine( penTarget1, rcTracker.X + 3, nLineY, rcTracker.Right - 4, nLineY );
				g.DrawLine( penTarget2, rcTracker.X + 3, nLineY - 1, rcTracker.Right - 4, nLineY - 1 );
			}
			else
			{
				int nLineX = rcTracker.X + (rcTracker.Width / 2);
				g.DrawLine( penTarget1, nLineX, rcTracker.Y + 3, nLineX, rcTracker.Bottom - 4 );
				g.DrawLine( penTarget2, nLineX - 1, rcTracker.Y + 3, nLineX - 1, rcTracker.Bottom - 4 );
			}

			Rectangle outline = rcTracker;
			// DrawRectangle covers width + 1 by height + 1 pixels, so shrinking by one keeps the
			// outline inside rcTracker.
			outline.Height -= 1;
			outline.Width -= 1;
			g.DrawRectangle( penOutline, outline );

			// The pressed bitmap shows from a mouse down on the tracker until the matching mouse
			// up.
			Bitmap bmpOverlay = (m_bTrackerPressed) ? m_bmTrackerPressed : m_bmTracker;
			// Paint the full bitmap
			if( bmpOverlay != null)
			{
				g.DrawImageUnscaled( bmpOverlay, rcTracker.Location );
			}

			penTarget2.Dispose();
			penTarget1.Dispose();
			penOutline.Dispose();
			brushTracker.Dispose();
		}

		/// <summary>
		/// Paints a particular value
		/// </summary>
		private void PaintLegendValue( Graphics g, int nValue, Pen penDot, bool bDrawString )
		{
			// The label is the ValueNames entry or the number, replaced by MinName or MaxName at
			// the range ends when those are non-empty.
			int nPos = GetValuePos( nValue );
			Rectangle rcBar = GetBarRect();
			string sValueString = GetValueAt( nValue );
			Rectangle sf = new Rectangle();
			Rectangle rcClient = ClientRectangle;
			StringFormat stringFormat = new StringFormat( StringFormat.GenericDefault );

			// LineLimit stops partly visible lines from being drawn inside the label box.
			stringFormat.FormatFlags |= StringFormatFlags.LineLimit;
			stringFormat.LineAlignment = StringAlignment.Center;

			if( nValue == m_nMin && m_sMinName != null && m_sMinName.Length > 0)
			{
				sValueString = m_sMinName;
			}
			else if( nValue == m_nMax && m_sMaxName != null && m_sMaxName.Length > 0)
			{
				sValueString = m_sMaxName;
			}

			if( m_bVertical )
			{
				g.DrawLine( penDot, rcBar.Left + 1, nPos, rcBar.Right - 2, nPos );

				if( bDrawString )
				{
					// Vertical labels sit right of the bar, centered on the tick, and stretch to
					// the client's right edge.
					sf.Size = new Size( 100, TextHeight );
					sf.X = rcBar.Right + 1;
					sf.Y = nPos - sf.Height / 2;
					sf.Width = rcClient.Width - (sf.X - rcClient.X);
				}
			}
			else
			{
				g.DrawLine( penDot, nPos, rcBar.Top + 1, nPos, rcBar.Bottom - 2 );

				if( bDrawString )
				{
					// Horizontal labels are rotated text below the bar, centered on the tick, with
					// a 100 pixel box along their length.
					stringFormat.FormatFlags |= StringFormatFlags.DirectionVertical;

					sf.Size = new Size( TextHeight, 100 );
					sf.X = nPos - sf.Width / 2;
					sf.Y = rcBar.Bottom + 1;
				}
			}

			if( bDrawString )
			{
				using( Brush brushLegend = new SolidBrush( m_clrDots ) )
				{
					// Same font that GetPreferredSize measures, so the reserved space matches the
					// drawn labels.
					g.DrawString( sValueString, Fonts.All[ 2 ], brushLegend, sf, stringFormat );
				}
			}
		}

		/// <summary>
		/// Paints the legend dots
		/// </summary>
		private void PaintDots( Graphics g )
		{
			Rectangle rcBar = GetBarRect();
			Pen penDot = new Pen( m_clrDots );

			// A zero range would divide by zero in the step calculation below, so nothing is
			// drawn.
			if( m_nMin == m_nMax )
			{
				return;
			}

			if( m_bVertical )
			{
				// fLineStep is the pixel gap between ticks; a 200 pixel bar over 0..100 with Step
				// 10 gives 20, so every tick is labeled (over 15). With Step 1 the gap is 2, at
				// most 4, so only the fallback values are drawn.
				float fLineStep = (float) rcBar.Height / (m_nMax - m_nMin) * m_nStep;
				bool bDrawString = true;

				if( fLineStep > 4.0f )
				{
					for( int n = m_nMin; n <= m_nMax; n += m_nStep )
					{
						PaintLegendValue( g, n, penDot, fLineStep > 15 && bDrawString );
					}
				}
				else
				{
					// Fallback draws just Min, Max and the value 0.
					foreach( int nValue in new int[] { m_nMin, m_nMax, 0 } )
					{
						PaintLegendValue( g, nValue, penDot, bDrawString );
					}
				}
			}
			else
			{
				float fLineStep = (float) rcBar.Width / (m_nMax - m_nMin) * m_nStep;
				// Rotated labels hang below the bar, so they are drawn only when the height
				// GetPreferredSize reserves for them is available; vertical sliders always allow
				// labels.
				bool bDrawString = (ClientSize.Height >= GetPreferredSize().Height);

				// The horizontal threshold is 2 pixels between ticks rather than the vertical 4.
				if( fLineStep > 2.0f )
				{
					for( int n = m_nMin; n <= m_nMax; n += m_nStep )
					{
						PaintLegendValue( g, n, penDot, fLineStep > 15 && bDrawString );
					}
				}
				else
				{
					foreach( int nValue in new int[] { m_nMin, m_nMax, 0 } )
					{
						PaintLegendValue( g, nValue, penDot, bDrawString );
					}
				}
			}

			penDot.Dispose();
		}

		/// <summary>
		/// Names {"Off","Low","High"} turn value 1 into "Low"; value 5 or any negative value falls
		/// back to its number.
		/// </summary>
		private string GetValueAt( int nValue )
		{
			if( (nValue >= 0) && (m_aValues != null) && (m_aValues.Count > nValue) )
			{
				return m_aValues[ nValue ];
			}

			return nValue.ToString();
		}
	  #endregion Drawing

	  #region Size Handling
		/// <summary>
		/// m_nValue is the committed value; the setters keep it within m_nMin..m_nMax.
		/// </summary>
		private int m_nMax = 100;
		private int m_nMin = 0;
		private int m_nStep = 1;
		private int m_nValue = 0;
		private bool m_bVertical = false;

		/// <summary>
		/// Recomputed by AdjustTrackerSize on every resize, orientation or slim change; this
		/// starting size lasts only until then.
		/// </summary>
		private Size m_sizeTracker = new Size( 11, 16 ); // Width and Height of tracking slider
		private const int TextHeight = 15;    // Height of the legend strings below the slider
		/// <summary>
		/// Thickness of the bar across its axis; only AdjustBarWidth changes it, and only in slim
		/// mode.
		/// </summary>
		private int m_nBarSize = 7;

		/// <summary>
		/// Space reserved at each end for the increment and decrement images.
		/// </summary>
		private Size m_sizeUpDownButton = new Size( 23, 23 );

		/// <summary>
		/// Adjusts the size of the tracker and bar based on the current window size
		/// </summary>
		private void AdjustTrackerSize()
		{
			// Vertical trackers span the client width less 2 (slim) or 4 pixels, with a height of
			// a sixth of the client height, clamped to 20..70 slim or 9..30 otherwise. A 300 pixel
			// height gives 50, which normal mode clamps to 30.
			Size size = this.ClientSize;

			if( m_bVertical )
			{
				m_sizeTracker.Width = size.Width;
				if( IsSlim )
				{
					m_sizeTracker.Width -= 2;
					m_sizeTracker.Height = size.Height / 6;

					m_sizeTracker.Height = Math.Min( 70, m_sizeTracker.Height );
					m_sizeTracker.Height = Math.Max( 20, m_sizeTracker.Height );
				}
				else
				{
					m_sizeTracker.Width -= 4;
					m_sizeTracker.Height = size.Height / 6;

					m_sizeTracker.Height = Math.Min( 30, m_sizeTracker.Height );
					m_sizeTracker.Height = Math.Max( 9, m_sizeTracker.Height );
				}
			}
			else
			{
				// Horizontal trackers take the client height less 4, clamped to 8..60, and a sixth
				// of the width, clamped to 9..30; a 120 pixel width gives 20.
				m_sizeTracker.Height = size.Height - 4;
				m_sizeTracker.Height = Math.Min( 60, m_sizeTracker.Height );
				m_sizeTracker.Height = Math.Max(  8, m_sizeTracker.Height );

				m_sizeTracker.Width = size.Width / 6;

				m_sizeTracker.Width = Math.Min( 30, m_sizeTracker.Width );
				m_sizeTracker.Width = Math.Max( 9, m_sizeTracker.Width );
			}

			if( m_bmTracker != null)
			{
				m_bmTracker.Dispose();
				m_bmTracker = null;
			}

			// A collapsed client area yields no tracker bitmap; PaintTracker then skips the
			// overlay.
			if( m_sizeTracker.Width > 0 && m_sizeTracker.Height > 0 )
			{
				m_bmTracker = new Bitmap( m_sizeTracker.Width, m_sizeTracker.Height );

				using( var g = Graphics.FromImage( m_bmTracker ) )
				{
					WinFormsTools.DrawDesignButton( g, "Slim", new Rectangle( Point.Empty, m_sizeTracker ), false );
				}

				m_bmTrackerPressed = new Bitmap( m_sizeTracker.Width, m_sizeTracker.Height );

				using( var g = Graphics.FromImage( m_bmTrackerPressed ) )
				{
					WinFormsTools.DrawDesignButton( g, "Slim", new Rectangle( Point.Empty, m_sizeTracker ), true );
				}
			}

			// Runs last because the slim bar thickness is derived from the tracker width just
			// computed.
			AdjustBarWidth();
		}

		private void AdjustBarWidth()
		{
			if( IsSlim )
			{
				if( m_bmBar != null)
				{
					m_bmBar.Dispose();
					m_bmBar = null;
				}

				// Half the tracker width less 2, clamped to 8..20: a 40 pixel tracker gives 18, a
				// 100 pixel one gives 20.
				m_nBarSize = Math.Min( 20, Math.Max( 8, (m_sizeTracker.Width / 2) - 2 ) );

				Size size = GetBarRect().Size;
				// Two pixels taller than the bar rectangle.
				size.Height += 2;

				if( size.Width > 0 && size.Height > 0 )
				{
					m_bmBar = new Bitmap( size.Width, size.Height );

					using( var g = Graphics.FromImage( m_bmBar ) )
					{
						WinFormsTools.DrawDesignButton( g, "Slim", new Rectangle( Point.Empty, size ), false );
					}
				}
			}
		}

		/// <summary>
		/// Returns the rectangle of the slider bar
		/// </summary>
		private Rectangle GetBarRect()
		{
			Rectangle rcClient = this.ClientRectangle;
			Rectangle rcBar = new Rectangle();

			if( m_bVertical )
			{
				rcBar.Width = m_nBarSize;
				// Subtracting the tracker height plus 6 keeps a tracker centered on either end
				// inside the client with 3 pixels to spare; a 300 pixel client with a 30 pixel
				// tracker gives a 264 pixel bar starting at Y 18.
				rcBar.Height = rcClient.Height - 6 - m_sizeTracker.Height;
				rcBar.Y = rcClient.Y + 3 + (m_sizeTracker.Height / 2);

				if( m_bShowIncDec && rcClient.Height > m_sizeUpDownButton.Height * 2 + 10 )
				{
					rcBar.Height -= m_sizeUpDownButton.Height * 2;
					rcBar.Y += m_sizeUpDownButton.Height;
				}

				// When the client is narrower than the label space needs, the bar is centered;
				// otherwise it lines up under the tracker's center near the left, leaving the rest
				// for labels.
				var size = this.GetPreferredSize();

				if ( rcClient.Width < size.Width )
				{
					rcBar.X = rcClient.X + (( rcClient.Width - m_nBarSize ) / 2);
				}
				else
				{
					rcBar.X = rcClient.Left + (m_sizeTracker.Width / 2 - rcBar.Width / 2);    // Get the actual bar rectangle
				}
			}
			else
			{
				// Half a tracker width is reserved at each end, so the tracker centered on Min or
				// Max stays inside the client.
				rcBar.Width = rcClient.Width - m_sizeTracker.Width;
				rcBar.Height = m_nBarSize;
				rcBar.X = rcClient.X + (m_sizeTracker.Width / 2);

				if( m_bShowIncDec && rcClient.Width > m_sizeUpDownButton.Width * 2 + 10 )
				{
					rcBar.Width -= m_sizeUpDownButton.Width * 2;
					rcBar.X += m_sizeUpDownButton.Width;
				}

				var size = this.GetPreferredSize();

				// Same rule as the vertical case: centered when labels don't fit, otherwise
				// aligned with the tracker's middle near the top.
				if ( rcClient.Height < size.Height )
				{
					rcBar.Y = rcClient.Y + (( rcClient.Height - m_nBarSize ) / 2);
				}
				else
				{
					rcBar.Y = rcClient.Top + (m_sizeTracker.Height / 2 - rcBar.Height / 2);    // Get the actual bar rectangle
				}
			}

			return rcBar;
		}

		/// <summary>
		/// Gets the position of the given value
		/// </summary>
		private int GetValuePos( int nValue )
		{
			Rectangle rcBar = GetBarRect();
			// The mapping is linear from Min; vertical bars are inverted so Max is at the top.
			// With the bar at Y 18, height 264 and range 0..100, value 25 gives 282 - 66 + 0.5,
			// truncated to 216.
			nValue -= m_nMin;

			if( m_bVertical )
			{
				if( m_nMax == m_nMin )
				{
					return rcBar.Bottom;
				}

				float fXStep = (float) rcBar.Height / (m_nMax - m_nMin);
				return (int) (rcBar.Bottom - nValue * fXStep + 0.5f);
			}
			else
			{
				if( m_nMax == m_nMin )
				{
					return rcBar.Left;
				}

				float fXStep = (float) rcBar.Width / (m_nMax - m_nMin);
				return (int) (rcBar.X + nValue * fXStep + 0.5f);
			}
		}

		/// <summary>
		/// Gets the rectangle of the tracker
		/// </summary>
		private Rectangle GetTrackerRect( int nValue )
		{
			if( m_nMax == m_nMin )
			{
				// A zero range returns an empty rectangle, so painting skips the tracker and hit
				// tests never match it.
				return Rectangle.Empty;
			}

			Rectangle rcClient = this.ClientRectangle;
			Rectangle rcBar = GetBarRect();
			int nValuePos = GetValuePos( nValue );

			if( m_bVertical )
			{
				return new Rectangle(
								rcBar.X + rcBar.Width/2 - m_sizeTracker.Width / 2,
					              nValuePos - m_sizeTracker.Height / 2,
					              m_sizeTracker.Width,
					              m_sizeTracker.Height );
			}
			else
			{
				return new Rectangle(
								nValuePos - m_sizeTracker.Width / 2,
					              rcBar.Y + (rcBar.Height / 2) - m_sizeTracker.Height / 2,
					              m_sizeTracker.Width,
					              m_sizeTracker.Height );
			}
		}
	  #endregion

	  #region Event Handling
		protected override void OnMouseDown( MouseEventArgs e)
		{
			// The mouse overrides route through the public Do methods so other code can feed
			// pointer input with explicit coordinates; those methods report the left button to the
			// base events.
			DoMouseDown( new Point( e.X, e.Y ) );
		}

		public void DoMouseDown( Point ptPosition )
		{
			base.OnMouseDown( new MouseEventArgs( MouseButtons.Left, 1, ptPosition.X, ptPosition.Y, 0 ) );

			// Focus is taken so the '+' and '-' keys reach this control afterwards.
			this.Focus();
			Rectangle rcMe = GetTrackerRect( m_nValue );
			Size size = SystemInformation.DragSize;
			// The click area is three times the system drag size, centered on the press point; a
			// release inside it counts as a click.
			size.Width *= 3;
			size.Height *= 3;
			m_rcDrag = new Rectangle( ptPosition, size );
			m_rcDrag.Offset( -size.Width / 2, -size.Height / 2 );

			if( rcMe.Contains( ptPosition.X, ptPosition.Y ) )
			{
				// Keeping the grab offset stops the tracker from jumping so its corner meets the
				// cursor.
				m_ptCursorOffset.X = ptPosition.X - rcMe.X;
				m_ptCursorOffset.Y = ptPosition.Y - rcMe.Y;
				m_rcCurrentTracker = rcMe;
				m_bTracking = true;
				m_bTrackerPressed = true;

				m_nCurrentValue = m_nValue;

				// Capture keeps moves and the release arriving even when the cursor leaves the
				// control.
				this.Capture = true;

				// int.MinValue differs from any reachable value, so the first timer tick always
				// reports.
				m_nLastReportedValue = int.MinValue;
				timerTrackValue.Start();

				Invalidate();
			}
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			DoMouseMove( new Point( e.X, e.Y ) );
		}

		public void DoMouseMove( Point ptPosition )
		{
			base.OnMouseMove( new MouseEventArgs( MouseButtons.None, 0, ptPosition.X, ptPosition.Y, 0 ) );

			if( m_bTracking )
			{
				int nValue;

				Rectangle rcBar = GetBarRect();

				if( m_bVertical )
				{
					// The tracker follows the cursor by the saved offset, and its center is
					// converted to a value; the vertical formula reduces to (Bottom - centerY) /
					// step.
					m_rcCurrentTracker.Y = ptPosition.Y - m_ptCursorOffset.Y;
					ptPosition.Y = m_rcCurrentTracker.Y + m_rcCurrentTracker.Height / 2;
					float fYStep = (float) rcBar.Height / (m_nMax - m_nMin);
					nValue = (int) ((rcBar.Bottom + rcBar.Top - (ptPosition.Y + rcBar.Y)) / fYStep + 0.5f);
				}
				else
				{
					m_rcCurrentTracker.X = ptPosition.X - m_ptCursorOffset.X;
					ptPosition.X = m_rcCurrentTracker.X + m_rcCurrentTracker.Width / 2;
					float fXStep = (float) rcBar.Width / (m_nMax - m_nMin);
					// With the bar at X 10, width 200 and range 0..100, the step is 2, so a center
					// at 111 gives 101 / 2 + 0.5, truncated to 51, before snapping.
					nValue = (int) ((ptPosition.X - rcBar.X) / fXStep + 0.5f);
				}

				// The offset from Min is snapped with Tools.RoundTo using Step, shifted back by
				// Min, then clamped to the range.
				nValue = m_nMin + Tools.RoundTo( nValue, m_nStep );

				if( nValue > m_nMax )
				{
					nValue = m_nMax;
				}
				else if( nValue < m_nMin )
				{
					nValue = m_nMin;
				}

				// Only the old and new tracker areas are repainted, and only when the value
				// changes, so the tracker moves in value steps, not pixel by pixel.
				if( nValue != m_nCurrentValue )
				{
					Invalidate( GetTrackerRect( m_nCurrentValue ) );
					m_nCurrentValue = nValue;
					Invalidate( GetTrackerRect( m_nCurrentValue ) );
				}
			}
		}

		/// <summary>
		/// Performs OnLButtonUp()
		/// </summary>
		protected override void OnMouseUp( MouseEventArgs e )
		{
			DoMouseUp( new Point( e.X, e.Y ) );
		}

		public void DoMouseUp( Point ptPosition )
		{
			base.OnMouseUp( new MouseEventArgs( MouseButtons.Left, 1, ptPosition.X, ptPosition.Y, 0 ) );

			if( m_bTracking )
			{
				// The dragged value becomes the committed value, and the final report carries
				// IsTracking false.
				m_nValue = m_nCurrentValue;
				this.Capture = false;
				m_bTracking = false;
				m_bTrackerPressed = false;
				timerTrackValue.Stop();

				Invalidate();
				OnValueChanged( new ValueChangedArgs( m_nValue, false, 0 ) );
			}
			else
			{
				// A release outside the press area is a drag, not a click, so nothing happens.
				if( m_rcDrag.Contains( ptPosition ) )
				{
					DoMouseClick( ptPosition, MouseButtons.Left );
				}
			}
		}

		public void DoMouseClick( Point ptPosition, MouseButtons eButton )
		{
			if( !m_bTracking )
			{
				// Vertical clicks below the tracker lower the value and clicks above raise it;
				// horizontal clicks to the right raise it and to the left lower it. Clicks on the
				// tracker itself do nothing.
				Rectangle rcMe = GetTrackerRect( m_nValue );

				if( m_bVertical )
				{
					if( ptPosition.Y > rcMe.Bottom )
					{
						// Going through Value clamps to the range and raises ValueChanged unless
						// notifications are suspended.
						Value -= m_nIncDecStep;
					}
					else if( ptPosition.Y < rcMe.Top )
					{
						Value += m_nIncDecStep;
					}
				}
				else
				{
					if( ptPosition.X > rcMe.Right )
					{
						Value += m_nIncDecStep;
					}
					else if( ptPosition.X < rcMe.Left )
					{
						Value -= m_nIncDecStep;
					}
				}
			}
		}

		/// <summary>
		/// Performs OnSize()
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Tracker and bar geometry, including the slim bitmaps, is rebuilt for the new size.
			AdjustTrackerSize();
		}

		#region Keyboard Handling
		protected override void OnKeyDown( KeyEventArgs e )
		{
			base.OnKeyDown( e );
		}

		protected override void OnKeyPress( KeyPressEventArgs e )
		{
			if( e.KeyChar == '+' )
			{
				// Keys move the value by exactly 1, ignoring Step and IncDecStep.
				this.Value++;
			}
			else if( e.KeyChar == '-' )
			{
				this.Value--;
			}

			base.OnKeyPress( e );
		}
	  #endregion Keyboard Handling
	  #endregion Event Handling

	  #region Properties
		/// <summary>
		/// Gets/sets the desired size of the legend
		/// </summary>
		public override Size GetPreferredSize( Size proposedSize )
		{
			// Only the dimension across the bar changes; the other is taken from proposedSize
			// unchanged.
			Size size = proposedSize;
			int nMaxString = 0;

			using( Graphics g = this.CreateGraphics() )
			{
				if( m_aValues != null )
				{
					foreach( string sValue in m_aValues )
					{
						int nWidth = (int) (g.MeasureString( sValue, Fonts.All[ 2 ] ).Width + 0.5f);
						nMaxString = Math.Max( nMaxString, nWidth );
					}
				}
				else
				{
					int nMaxWidth = (int) (g.MeasureString( m_nMax.ToString(), Fonts.All[ 2 ] ).Width + 0.5f);
					int nMinWidth = (int) (g.MeasureString( m_nMin.ToString(), Fonts.All[ 2 ] ).Width + 0.5f);
					nMaxString = Math.Max( nMaxWidth, nMinWidth );
				}
			}

			if( m_bVertical )
			{
				// The widest label plus 30 pixels: labels 22 pixels wide give 52.
				size.Width = nMaxString + 30;
			}
			else
			{
				size.Height = nMaxString + 30;
			}

			return size;
		}

		public Size GetPreferredSize()
		{
			return GetPreferredSize( Size.Empty );
		}

		/// <summary>
		/// Gets/sets the value as an integer
		/// </summary>
		public int Value
		{
			get
			{
				return m_nValue;
			}
			set
			{
				// During a drag the value is stored without redraw or event, and the mouse-up
				// commit later overwrites it with the dragged value.
				SetValueSilent( value, !m_bTracking );

				if( !m_bTracking && !m_bSuspendValueChanged )
				{
					OnValueChanged( new ValueChangedArgs( m_nValue, false, 0 ) );
				}
			}
		}

		public int CurrentValue
		{
			get
			{
				// Returns the in-progress value while dragging, otherwise the committed one.
				if( !m_bTracking )
				{
					return m_nValue;
				}

				return m_nCurrentValue;
			}
		}

		private bool m_bSlim;

		public bool IsSlim
		{
			get
			{
				return m_bSlim;
			}

			set
			{
				// Geometry is rebuilt only when Tools.Set reports a change, because slim and
				// normal modes size the tracker and bar differently.
				if( Tools.Set( ref m_bSlim, value ) )
				{
					OnSizeChanged( EventArgs.Empty );
					Invalidate();
				}
			}
		}

		public void SetValueSilent( int nValue, bool bRedraw )
		{
			// Clamps without any notification; over 0..100, 150 is stored as 100.
			if( nValue > m_nMax )
			{
				m_nValue = m_nMax;
			}
			else if( nValue < m_nMin )
			{
				m_nValue = m_nMin;
			}
			else
			{
				m_nValue = nValue;
			}

			if( bRedraw )
			{
				Invalidate();
			}
		}

		public void SetMinMaxSilent( int nMin, int nMax, bool bRedraw )
		{
			// Min is applied and clamped before Max, so reversed bounds leave the value at nMax:
			// min 50, max 10 and value 30 give 50, then 10.
			m_nMin = nMin;

			if( m_nValue < m_nMin )
			{
				m_nValue = m_nMin;
			}

			m_nMax = nMax;

			if( m_nValue > m_nMax )
			{
				m_nValue = m_nMax;
			}

			if( bRedraw )
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the minimum value of the bar
		/// </summary>
		public int Min
		{
			get
			{
				return m_nMin;
			}
			set
			{
				// Ignored while ValueNames is set, since the list fixes the range; raising the
				// value goes through Value and so notifies.
				if( m_aValues == null )
				{
					m_nMin = value;

					if( m_nValue < m_nMin )
					{
						Value = m_nMin;
					}

					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets/sets the maximum value of the slider
		/// </summary>
		public int Max
		{
			get
			{
				return m_nMax;
			}
			set
			{
				if( m_aValues == null )
				{
					m_nMax = value;

					if( m_nValue > m_nMax )
					{
						Value = m_nMax;
					}

					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets/sets the interval of step between dots 
		/// </summary>
		[DefaultValue( 1 )]
		public int Step
		{
			get
			{
				return m_nStep;
			}
			set
			{
				// Step sets both the tick spacing and drag snapping.
				m_nStep = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets whether the bar is vertical or horizontal
		/// </summary>
		[DefaultValue( false )]
		public bool Vertical
		{
			get
			{
				return m_bVertical;
			}
			set
			{
				m_bVertical = value;
				// Orientation swaps which client dimension drives the tracker and bar sizes.
				AdjustTrackerSize();
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the color of the slider bar
		/// </summary>
		[DefaultValue( typeof( Color ), "White" )]
		public Color BarColor
		{
			get
			{
				return m_clrBar;
			}
			set
			{
				m_clrBar = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the color of the dots
		/// </summary>
		[DefaultValue( typeof( Color ), "Black" )]
		public Color LegendColor
		{
			get
			{
				return m_clrDots;
			}
			set
			{
				m_clrDots = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the values to display
		/// </summary>
		public IList<string> ValueNames
		{
			get
			{
				return m_aValues;
			}
			set
			{
				// A list fixes the range to 0..Count - 1; setting null leaves the last range in
				// place.
				m_aValues = value;

				if( m_aValues != null )
				{
					m_nMin = 0;
					m_nMax = m_aValues.Count - 1;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets/sets the name of the string in a Min value
		/// </summary>
		public string MinName
		{
			get
			{
				return m_sMinName;
			}
			set
			{
				// No redraw is requested, so the new name shows at the next paint.
				m_sMinName = value;
			}
		}

		/// <summary>
		/// Gets/sets the name of the value at the Max point
		/// </summary>
		public string MaxName
		{
			get
			{
				return m_sMaxName;
			}
			set
			{
				m_sMaxName = value;
			}
		}

		/// <summary>
		/// Gets/sets whether to hide the value header
		/// </summary>
		[DefaultValue( false )]
		public bool HideLegend
		{
			get
			{
				return m_bHideLegend;
			}
			set
			{
				m_bHideLegend = value;
				Invalidate( false );
			}
		}
		#endregion

	  #region Properties
		/// <summary>
		/// Gets/sets whether to show increment and decrement arrow buttons
		/// </summary>
		[DefaultValue( true )]
		public bool ShowIncDec
		{
			get
			{
				return m_bShowIncDec;
			}
			set
			{
				m_bShowIncDec = value;
				Invalidate( false );
			}
		}

		/// <summary>
		/// Gets/sets whether what the increment/decrement step value should be
		/// </summary>
		[DefaultValue( 1 )]
		public int IncDecStep
		{
			get
			{
				return m_nIncDecStep;
			}
			set
			{
				// Applied per click beside the tracker, not to keyboard steps.
				m_nIncDecStep = value;
			}
		}

		/// <summary>
		/// Used only by the slim vertical bar fill above the value; transparent by default.
		/// </summary>
		private Color m_clrUpperBar = Color.Transparent;
		public Color LowerBarColor
		{
			get
			{
				return m_clrLowerBar;
			}

			set
			{
				m_clrLowerBar = value;
				Invalidate();
			}
		}

		private Color m_clrLowerBar = Color.Transparent;

		public Color UpperBarColor
		{
			get
			{
				return m_clrUpperBar;
			}

			set
			{
				m_clrUpperBar = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets whether the slider is currently scrolling...
		/// </summary>
		public bool IsTracking
		{
			get
			{
				return m_bTracking;
			}
		}
	  #endregion Properties
	  #region Private Variables (Controls)
		/// <summary>
		/// These bitmaps belong to the control and are released in Dispose.
		/// </summary>
		private System.Drawing.Bitmap m_bmTracker;
		private System.Drawing.Bitmap m_bmTrackerPressed;
		private System.Drawing.Bitmap m_bmBar;
	  #endregion Private Variables (Controls)

		#region Event Handlers
		bool m_bTrackerPressed;

		bool m_bTracking;
		int m_nCurrentValue;
		/// <summary>
		/// Last value the timer reported during the current drag.
		/// </summary>
		int m_nLastReportedValue;
		Color m_clrBar = Color.White;
		Color m_clrDots = Color.Black;
		bool m_bShowIncDec = true;
		int m_nIncDecStep = 1;

		/// <summary>
		/// Cursor position relative to the tracker's corner at mouse down.
		/// </summary>
		Point m_ptCursorOffset;
		Rectangle m_rcCurrentTracker;

		string m_sMinName;
		string m_sMaxName;

		bool m_bHideLegend;
		IList<string> m_aValues = null;
		/// <summary>
		/// Area around the last press in which a release counts as a click; empty before any press.
		/// </summary>
		Rectangle m_rcDrag;

		// Tracker value tick -- Occurs on timer event
		private void timerTrackValue_Tick( object sender, System.EventArgs e )
		{
			// Notify of the track value change
			if( m_bTracking && (m_nCurrentValue != m_nLastReportedValue) )
			{
				// At most one report per tick, and only when the dragged value moved since the
				// last report.
				OnValueChanged( new ValueChangedArgs( m_nValue, true, m_nCurrentValue ) );
				m_nLastReportedValue = m_nCurrentValue;
			}
		}
		#endregion Event Handlers
		#region ControlMixin Handlers
		protected override void Dispose( bool bDisposing )
		{
			// The bitmaps and handlers are released only on explicit disposal, not from a
			// finalizer.
			if ( bDisposing )
     {
				// Dispose Private Variables (Controls)
				if( m_bmBar != null)
				{
					m_bmBar.Dispose();
					m_bmBar = null;
				}

				if( m_bmTracker != null)
				{
					m_bmTracker.Dispose();
					m_bmTracker = null;
				}

				if( m_bmTrackerPressed != null)
				{
					m_bmTrackerPressed.Dispose();
					m_bmTrackerPressed = null;
				}

				// Clear all delegates
				this.ValueChangedWeakEvent.Clear();

				// DotNet Dispose
				if (components != null)
					components.Dispose();
			}

			// Let base clean up
			base.Dispose( bDisposing );
		}
		#endregion ControlMixin Handlers

		#region Form initialization
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;   // Required designer variable.

		private System.Windows.Forms.Timer timerTrackValue;
		/// <summary>
		/// The timer is owned by components, so disposing components releases it; its 60 ms
		/// interval sets how often drag values are reported.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timerTrackValue = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timerTrackValue
			// 
			this.timerTrackValue.Interval = 60;
			this.timerTrackValue.Tick += new System.EventHandler(this.timerTrackValue_Tick);
			this.ResumeLayout(false);

		}
		#endregion Form initialization
	}
}
