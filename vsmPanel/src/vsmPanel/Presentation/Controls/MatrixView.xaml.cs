/*
 * Draws a crosspoint grid of targets (columns) and sources (rows) on three bitmap surfaces: a
 * targets header, a sources header and the matrix itself. Clicks on the grid become connect
 * messages handed to the panel context. Setting ViewRsn attaches a view and its Refresh event, and
 * the paint handlers draw nothing until a view is attached; each paint draws with GDI+ directly
 * into the surface's pixel buffer. The scroll bars move the surfaces in whole cells of XpointSize
 * pixels. Families can collapse into one slot, so display slots are mapped to signal indices, and
 * a negative index marks a collapsed header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Drw2D = System.Drawing;
using Drw2DImg = System.Drawing.Imaging;
using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Lib;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.WindowsForms;
using vsmPanel.Presentation.WindowsForms.Extensions;
using vsmPanel.Services;
using vsmPanel.Core;
using vsmPanel.Remote.Messages;

namespace vsmPanel.Presentation.Controls
{
	public partial class MatrixView : System.Windows.Controls.UserControl
	{
		private readonly Size SizeScale = new Size(1.0, 1.0);
		/// <summary>
		/// Side length in pixels of one cell; slots, scroll values and pixel offsets convert by
		/// this factor, so scroll value 10 is a 160-pixel offset.
		/// </summary>
		private const int XpointSize = 16;
		/// <summary>
		/// Thickness in pixels of the family band along the top of the targets header and the left
		/// of the sources header; a click closer to that edge than this collapses the family.
		/// </summary>
		private const int FamilyRectHeight = 15;
		private readonly ColorArgb ItemBackgroundColor = ColorArgb.White;
		private readonly ColorArgb LineColor = ColorArgb.FromArgb(32, 0);
		private readonly ColorArgb HihlightMatrixColor = ColorArgb.FromArgb(50, SystemColors.HighlightColor.R, SystemColors.HighlightColor.G, SystemColors.HighlightColor.B);
		/// <summary>
		/// Each crosspoint state icon is copied once from the embedded GDI+ images into a raw
		/// 32-bit ARGB buffer, so it can be blitted straight into the matrix bitmap.
		/// </summary>
		private readonly RenderBitmap XpointBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint);
		private readonly RenderBitmap TielineBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_Tieline);
		private readonly RenderBitmap VirtualPhysicalBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_PhysicalVirtual);
		private readonly RenderBitmap BlindBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_Blind);
		private readonly RenderBitmap LockedBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_Locked);
		private readonly RenderBitmap VirtualBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_Virtual);
		private readonly RenderBitmap EffectiveBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_Effective);
		private readonly RenderBitmap SourceBlindBitmap = GetRenderBitmap(vsmPanel.Presentation.WindowsForms.Images.MatrixXpoint_SourceBlind);
		/// <summary>
		/// Chooses which list F3 and Ctrl+F continue: it is true after a source search dialog was
		/// accepted and false after a target one.
		/// </summary>
		private bool _isSourceToFind;
		private View _matrix;
		private DispatcherTimer _refreshTimer;
		/// <summary>
		/// Hovered cell as (target slot, source slot), in the same slot numbering as the
		/// selections; -1 on an axis means no column or row is highlighted.
		/// </summary>
		private IntegerPoint _highlightedPoint = new IntegerPoint(-1, -1);
		private IntegerPoint _matrixHighlightedPoint = new IntegerPoint(-1, -1);
		/// <summary>
		/// Holds the selected target display slots, not signal indices, so collapsing or expanding
		/// a family changes which targets these slots point at.
		/// </summary>
		private List<int> _selectedTargetSlots = new List<int>();
		/// <summary>
		/// Only one source slot can be selected at a time; -1 means none.
		/// </summary>
		private int _selectedSourceSlot = -1;
		/// <summary>
		/// Anchor slot for Shift+click ranges. It stays -1 until the first Shift+click, which takes
		/// the last selected slot. Ctrl clicks and plain clicks reset it.
		/// </summary>
		private int _firstShiftSelectedSlot = -1;
		/// <summary>
		/// Collapsed families as (first display slot, member count), kept sorted by start slot so
		/// BinarySearch can find a header slot. Each start is counted in slots after all earlier
		/// collapses.
		/// </summary>
		private List<SignalRegion> _collapsedTargets = new List<SignalRegion>();
		private List<SignalRegion> _collapsedSources = new List<SignalRegion>();
		/// <summary>
		/// Filled by the targets header right-click handler and read by the lock and unlock menu
		/// items, so the menu acts on the targets gathered when it opened.
		/// </summary>
		private List<Signal> _targetsToLock = new List<Signal>();
		private List<Signal> _targetsToUnlock = new List<Signal>();
		/// <summary>
		/// Signal index of the last search hit; -1 makes the next search open the find dialog
		/// first.
		/// </summary>
		private int _foundTargetIndex = -1;
		private int _foundSourceIndex = -1;
		private string _targetLabelToFind = string.Empty;
		private string _sourceLabelToFind = string.Empty;
		private PanelContext _panelContext;
		private DoubleAnimation _blinkAnimation;
		private Dictionary<int, MenuItem> _signalLabelMenuItems = new Dictionary<int, MenuItem>();
		private Cursor _lastCursor;
		private XpointHighlightingAdorner _highlightingAdorner;
		/// <summary>
		/// Per column slot, records whether the vertical effective-source label belongs in that
		/// column; SetMatrix sizes it to the view's target count.
		/// </summary>
		private bool[] _drawnSourceNames;
		/// <summary>
		/// When true, the matrix paint recomputes the label flags and records them; when false, it
		/// reuses the flags recorded by an earlier paint.
		/// </summary>
		private bool _storeDrawnSourceNames = true;

		/// <summary>
		/// Changing ViewRsn looks the view up in the kernel and attaches it. WPF runs this callback
		/// only when the value changes, so the default 0 attaches nothing.
		/// </summary>
		public static readonly DependencyProperty ViewRsnProperty =
			DependencyProperty.Register("ViewRsn", typeof(ulong), typeof(MatrixView), new FrameworkPropertyMetadata(0ul, (obj, e) =>
			{
				var matrixView = (MatrixView)obj;
				matrixView.SetMatrix(Kernel.Instance.Views[(ulong)e.NewValue]);
			}));

		/// <summary>
		/// Copies the value into _isReadOnly, which is the flag the grid click handler actually
		/// reads.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MatrixView), new FrameworkPropertyMetadata(false, (obj, e) =>
			{
				((MatrixView)obj)._isReadOnly = (bool)e.NewValue;
				// A read-only view offers no lock button, so the user cannot unlock it.
				((MatrixView)obj).matrixLockToggleButton.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
			}));

		/// <summary>
		/// Read by the grid click handler. 0 connects without asking; 1 asks about every target
		/// whose source changes; 2 leaves out targets whose current source is a blind source.
		/// </summary>
		public static readonly DependencyProperty ConfirmationModeProperty =
			DependencyProperty.Register("ConfirmationMode", typeof(int), typeof(MatrixView), new FrameworkPropertyMetadata(0));

		/// <summary>
		/// When this is 0, the lock and unlock context menu items are still shown but disabled.
		/// </summary>
		public static readonly DependencyProperty TargetLockModeProperty =
			DependencyProperty.Register("TargetLockMode", typeof(int), typeof(MatrixView), new FrameworkPropertyMetadata(0));

		/// <summary>
		/// The field starts true while the property defaults to false. The property callback runs
		/// only on a change, so the field follows the property only after the property has been
		/// changed.
		/// </summary>
		private bool _isReadOnly = true;

		public MatrixView()
		{
			InitializeComponent();

			// One-shot repaint timer: View_Refresh starts and restarts it, and the first tick
			// stops it.
			this._refreshTimer = new DispatcherTimer(
				TimeSpan.FromMilliseconds(100),
				DispatcherPriority.Normal,
				new EventHandler(this.refreshTimer_Tick),
				this.Dispatcher);
			this._refreshTimer.IsEnabled = false;

			// Blinks the lock button when the read-only grid is clicked: opacity goes from 1 to 0
			// in 0.2 s and back, four times.
			this._blinkAnimation = new DoubleAnimation()
			{
				BeginTime = TimeSpan.Parse("0:0:0"),
				Duration = new Duration(TimeSpan.Parse("0:0:0.2")),
				From = 1,
				To = 0,
				RepeatBehavior = new RepeatBehavior(4),
				AutoReverse = true
			};
		}

		public ulong ViewRsn
		{
			get
			{
				return (ulong)GetValue(ViewRsnProperty);
			}
			set
			{
				SetValue(ViewRsnProperty, value);
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return (bool)GetValue(IsReadOnlyProperty);
			}
			set
			{
				SetValue(IsReadOnlyProperty, value);
			}
		}

		public int ConfirmationMode
		{
			get
			{
				return (int)GetValue(ConfirmationModeProperty);
			}
			set
			{
				SetValue(ConfirmationModeProperty, value);
			}
		}

		public int TargetLockMode
		{
			get
			{
				return (int)GetValue(TargetLockModeProperty);
			}
			set
			{
				SetValue(TargetLockModeProperty, value);
			}
		}

		/// <summary>
		/// F3 repeats the last kind of search, and Ctrl+F restarts it by resetting the hit index so
		/// the dialog opens. Ctrl+S and Ctrl+T start a source or a target search whatever the last
		/// kind was.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.F3)
			{
				if (_isSourceToFind)
				{
					FindNextSource();
				}
				else
				{
					FindNextTarget();
				}
			}
			else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F)
			{
				if (_isSourceToFind)
				{
					_foundSourceIndex = -1;
					FindNextSource();
				}
				else
				{
					_foundTargetIndex = -1;
					FindNextTarget();
				}
			}
			else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
			{
				_foundSourceIndex = -1;
				this.FindNextSource();
			}
			else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.T)
			{
				_foundTargetIndex = -1;
				this.FindNextTarget();
			}
		}

		/// <summary>
		/// The wheel scrolls the sources by one SmallChange per event, or the targets when Shift is
		/// held. The bounds checks stop at 0 and at Maximum, and setting Value also runs the scroll
		/// handlers that move the surfaces.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			try
			{
				if (Keyboard.Modifiers == ModifierKeys.Shift)
				{
					if (e.Delta < 0)
					{
						if (this.scrollX.Value < this.scrollX.Maximum)
							this.scrollX.Value += this.scrollX.SmallChange;
					}
					else if (e.Delta > 0)
					{
						if (this.scrollX.Value > 0)
							this.scrollX.Value -= this.scrollX.SmallChange;
					}
					this.targetsSurface.Invalidate();
				}
				else
				{
					if (e.Delta < 0)
					{
						if (this.scrollY.Value < this.scrollY.Maximum)
							this.scrollY.Value += this.scrollY.SmallChange;
					}
					else if (e.Delta > 0)
					{
						if (this.scrollY.Value > 0)
							this.scrollY.Value -= this.scrollY.SmallChange;
					}
					this.sourcesSurface.Invalidate();
				}
				this.matrixSurface.Invalidate();
			}
			catch (Exception exp)
			{
				Log.Write("Errors occurred: {0}", exp.Message);
			}
		}

		/// <summary>
		/// Families known to the kernel, with null entries dropped; this is the item source of both
		/// jump-to-family menus.
		/// </summary>
		private IEnumerable<SignalFamily> SignalFamilies
		{
			get
			{
				return Kernel.Instance.Signals.SignalFamilies.Where(family => family != null);
			}
		}

		/// <summary>
		/// Wraps the render bitmap's pixel memory in a GDI+ Bitmap through the scan0 constructor,
		/// which draws into that memory rather than into a copy. The optional clip keeps drawing
		/// inside the rectangle being repainted. Every caller disposes the context with using
		/// before its paint handler returns.
		/// </summary>
		private static GraphicsContext AllocateGraphics(RenderBitmap bitmap, IntegerRect? clipRect = null)
		{
			var gdiBitmap = new Drw2D.Bitmap(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Stride, Drw2DImg.PixelFormat.Format32bppArgb, bitmap.Bits);
			var graphics = Drw2D.Graphics.FromImage(gdiBitmap);
			if (clipRect != null)
			{
				graphics.SetClip(new Drw2D.Rectangle(clipRect.Value.X, clipRect.Value.Y, clipRect.Value.Width, clipRect.Value.Height));
			}
			return new GraphicsContext(graphics, gdiBitmap);
		}

		/// <summary>
		/// Copies a GDI+ image's pixels into a byte array as 32-bit ARGB rows of data.Stride bytes
		/// each. It unlocks the image before building the RenderBitmap, so the source image is left
		/// unlocked.
		/// </summary>
		private static RenderBitmap GetRenderBitmap(Drw2D.Bitmap gdiBitmap)
		{
			var data = gdiBitmap.LockBits(new Drw2D.Rectangle(0, 0, gdiBitmap.Width, gdiBitmap.Height), Drw2DImg.ImageLockMode.ReadOnly, Drw2DImg.PixelFormat.Format32bppArgb);
			var bytes = new byte[data.Stride * data.Height];
			System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
			gdiBitmap.UnlockBits(data);
			return RenderBitmap.Create(bytes, data.Width, data.Height);
		}

		#region Matrix handling

		/// <summary>
		/// Detaches from the old view's Refresh before attaching to the new one, so the old view no
		/// longer repaints this control. Selections are cleared because their slots referred to the
		/// old view; collapsed regions and find indices are left as they are.
		/// </summary>
		private void SetMatrix(View newMatrix)
		{
			if (_matrix != null)
				_matrix.Refresh -= this.View_Refresh;

			_selectedSourceSlot = -1;
			_selectedTargetSlots.Clear();

			_matrix = newMatrix;

			if (_matrix != null)
			{
				_matrix.Refresh += this.View_Refresh;
				// These maxima are provisional and counted in whole cells;
				// matrixSurface_ViewportSizeChanged later subtracts the number of visible cells.
				this.scrollX.Maximum = _matrix.TargetCount;
				this.scrollY.Maximum = _matrix.SourceCount;
				_drawnSourceNames = new bool[_matrix.TargetCount];
			}
			else
			{
				this.scrollX.Maximum = 0;
				this.scrollY.Maximum = 0;
			}
			InvalidateAllSurfaces();
		}

		/// <summary>
		/// Surfaces have to be invalidated on the UI thread, so a call from another thread re-posts
		/// itself through the dispatcher and returns. It also clears the hover adorner and makes
		/// the next matrix paint record its label flags again.
		/// </summary>
		private void InvalidateAllSurfaces()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new VoidDelegate0(InvalidateAllSurfaces));
				return;
			}

			_storeDrawnSourceNames = true;

			if (_highlightingAdorner != null)
			{
				_highlightingAdorner.Update(-1, -1);
			}

			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		private void MatrixView_Loaded(object sender, RoutedEventArgs e)
		{
			// The panel context is obtained by raising an event. If nothing answers, it stays
			// null, and then clicks and lock menu items send no messages.
			_panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);

			if (this.matrixSurface != null)
			{
				matrixSurface.FocusVisualStyle = null;
				matrixSurface.Focus();

				// The adorner draws the hover highlight over the matrix surface, so moving the
				// mouse never needs a matrix repaint.
				_highlightingAdorner = new XpointHighlightingAdorner(matrixSurface, XpointSize);
				AdornerLayer.GetAdornerLayer(this.matrixSurface).Add(_highlightingAdorner);
			}

			var menu = this.labelOptionsButton.TryFindResource("labelOptsMenu") as ContextMenu;

			if (menu != null)
			{
				// Binds the menu's IsOpen two-way to the button's IsChecked: checking the button
				// opens the menu, and closing the menu unchecks the button.
				var binding = new Binding("IsChecked") { Source = labelOptionsButton, Mode = BindingMode.TwoWay };
				menu.SetBinding(ContextMenu.IsOpenProperty, binding);
				menu.PlacementTarget = this.labelOptionsButton;

				// Builds the label entries once per load, then ticks the entry that matches the
				// current label index.
				CreateSignalLabelMenuItems(menu);
				CheckSignalLabelMenuItems();
			}
		}

		private void MatrixView_MouseLeave(object sender, MouseEventArgs e)
		{
			_highlightedPoint = new IntegerPoint(-1, -1);
			RemoveHighlighting();
		}

		/// <summary>
		/// Restarting the timer on every Refresh merges a burst of refreshes into one matrix
		/// repaint, 100 ms after the last one.
		/// </summary>
		private void View_Refresh(object oSender, EventArgs e)
		{
			_refreshTimer.Stop();
			_refreshTimer.Start();
		}

		private void refreshTimer_Tick(object sender, EventArgs e)
		{
			this.matrixSurface.Invalidate();
			_refreshTimer.Stop();
		}

		#endregion

		#region Matrix rendering

		/// <summary>
		/// Repaints the cells inside the clip rectangle. For each visible target column and source
		/// row whose pair can connect, it fills and frames the cell, then blits the icon of the
		/// first state that matches: physical, virtual, primary, effective, then the blind-source
		/// rules. After its rows are done, a column where no connection icon was drawn gets the
		/// effective source's name written vertically at its top.
		/// </summary>
		private void matrixSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			// The clip rect is in device pixels.
			var clipRect = e.ClipRect;

			// The clip rect in world coordinates.
			var clipRectInWorld = this.matrixSurface.ViewToWorld(clipRect);
			var bitmap = e.Bitmap;
			// The matrix X index space is defined by the targets.
			var viewIndexOffsetX = clipRectInWorld.X / XpointSize;
			// The matrix Y index space is defined by the sources.
			var viewIndexOffsetY = clipRectInWorld.Y / XpointSize;

			// Calculate the matrix cells that fit the clip rectangle.
			var viewTargetsCount = Math.Min(GetTargetsCount(), viewIndexOffsetX + (clipRect.Width / XpointSize) + 1);
			// Example: a clip at world X 320 that is 200 pixels wide gives an offset of 20 and an
			// end of 20 + 12 + 1 = 33, so columns 20 to 32 are drawn. The end is capped by the
			// number of targets before the first null entry.
			var viewSourcesCount = Math.Min(GetSourcesCount(), viewIndexOffsetY + (clipRect.Height / XpointSize) + 1);

			var signalHolder = Kernel.Instance.Signals;
			// Blind source numbers in this view, collected once per paint for the default-blind
			// rule further down.
			var blindSources = FindBlindSources();

			using (var graphicsContext = AllocateGraphics(e.Bitmap, e.ClipRect))
			using (var pen = new Drw2D.Pen(this.LineColor.ToDrawingColor()))
			using (var brushHihlight = new Drw2D.SolidBrush(HihlightMatrixColor.ToDrawingColor()))
			using (var panelFont = CreateSignalFont())
			using (var backgroundBrush = new Drw2D.SolidBrush(Drw2D.Color.FromArgb(160, Drw2D.Color.White)))
			{
				var g = graphicsContext.Graphics;
				// Background of the surface itself; any cell without an icon shows this colour.
				matrixSurface.Background = new SolidColorBrush(ItemBackgroundColor.ToColor());

				// Fill colours for 1x1-reverted cells: grayLivered when both signals are reverted,
				// paleGray when only one of them is.
				var grayLivered = ColorArgb.FromArgb(ItemBackgroundColor.A, 0x8080A0);
				var paleGray = ColorArgb.FromArgb(ItemBackgroundColor.A, 0x808080);

				// Flag indicating whether the current target has at least one source and the target family name is to be printed.
				bool cellLineStarted = false;

				// The column index at the current surface pixel. Updated in every column iteration.
				var currentColumnPixelOffset = (viewIndexOffsetX * XpointSize);

				// The Y offset in the clip rect. Updated on every row iteration.
				var graphicsRowYOffset = viewIndexOffsetY * XpointSize;
				// The initial Y offset + current row's X offset.
				var currentGraphicsYOffset = 0;
				// Cell rectangle in bitmap pixels, which is the world position minus the scroll
				// offset. It shrinks by 2 pixels on each side before the icon is blitted.
				var currentCenteredRectInViewForGraphics = default(IntegerRect);

				// For each column in the clip rect
				for (var columnIndexInMatrix = viewIndexOffsetX; columnIndexInMatrix < viewTargetsCount; columnIndexInMatrix++)
				{
					// The target's index in the list as it is in the list of collapsed ones.
					var realTargetIndex = this.GetTargetIndexAt(columnIndexInMatrix);
					// Collapsed header columns map to negative indices. A non-zero
					// GetCollapsedTargets marks such a column, and its cells are left empty.
					var currentTargetSignal = _matrix.GetTarget(realTargetIndex);
					graphicsRowYOffset = viewIndexOffsetY * XpointSize;

					// The current target is not null?
					if (currentTargetSignal != null && GetCollapsedTargets(columnIndexInMatrix) == 0)
					{
						// The cell line is about to start
						cellLineStarted = true;
						currentGraphicsYOffset = graphicsRowYOffset;

						// For each row in the clip rect
						for (var rowIndexInMatrix = viewIndexOffsetY; rowIndexInMatrix < viewSourcesCount; currentGraphicsYOffset += XpointSize, rowIndexInMatrix++)
						{
							// The source's index in the list as it is in the list of collapsed ones.
							var realSourceIndex = this.GetSourceIndexAt(rowIndexInMatrix);
							var currentSourceSignal = _matrix.GetSource(realSourceIndex);

							// Example: column 25, row 4, horizontal offset 160 and vertical offset
							// 0 give a cell at (400 − 160, 64) = (240, 64), 16 pixels square.
							currentCenteredRectInViewForGraphics = new IntegerRect(currentColumnPixelOffset - matrixSurface.HorizontalOffset, rowIndexInMatrix * XpointSize - matrixSurface.VerticalOffset, XpointSize, XpointSize);

							// Only cells intersecting the clip rectangle are drawn, which saves a lot of drawing each time the matrix is repainted.
							if (currentCenteredRectInViewForGraphics.IntersectsWith(clipRect) && currentSourceSignal != null && GetCollapsedSources(rowIndexInMatrix) == 0)
							{
								// This icon is used for a primary-source match. A locked target
								// switches it to the locked icon, and a tieline on either signal
								// overrides that with the tieline icon.
								RenderBitmap xPointImage = XpointBitmap;
								var tielineLink = false;
								System.Drawing.Point[] tielineRombusPolygon = null;

								// The target can be connected by the source?
								if (IsConnectable(currentTargetSignal, currentSourceSignal, out tielineLink))
								{
									// A cell where either signal is 1x1-reverted gets a grey fill
									// before anything else is drawn on it.
									if (currentTargetSignal.IsReverted1x1 || currentSourceSignal.IsReverted1x1)
									{
										if (currentTargetSignal.IsReverted1x1 && currentSourceSignal.IsReverted1x1)
											bitmap.FillRectangle(currentCenteredRectInViewForGraphics, grayLivered);
										else
											bitmap.FillRectangle(currentCenteredRectInViewForGraphics, paleGray);
									}

									if (currentTargetSignal.IsLockedTarget)
									{
										xPointImage = LockedBitmap;
									}

									if (currentTargetSignal.IsTieline || currentSourceSignal.IsTieline)
										xPointImage = TielineBitmap;

									// Target is the primary connection of current source
									if (currentTargetSignal.TargetLayer == currentSourceSignal.SourceLayer || currentSourceSignal.SourceLayers.Contains(currentTargetSignal.TargetLayer))
									{
										// Draw a white frame offset by 1 pixel, then the grid colored frame
										var backgroundRect = currentCenteredRectInViewForGraphics;
										backgroundRect.Offset(1, 1);
										bitmap.DrawRectangle(backgroundRect.X, backgroundRect.Y, backgroundRect.X + backgroundRect.Width, backgroundRect.Y + backgroundRect.Height, ColorArgb.White);
										bitmap.DrawRectangle(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, currentCenteredRectInViewForGraphics.X + currentCenteredRectInViewForGraphics.Width, currentCenteredRectInViewForGraphics.Y + currentCenteredRectInViewForGraphics.Height, LineColor);
									}
									else if (tielineLink)
									{
										// No fill, mark with romb shape rect instead.
										var rombRect = currentCenteredRectInViewForGraphics;
										rombRect.Inflate(-1, -1);
										// The diamond is inset one pixel inside the cell and kept,
										// so that a primary-source match below can fill it instead
										// of blitting an icon.
										tielineRombusPolygon = GetRombusPolygon(new Drw2D.Rectangle(rombRect.X, rombRect.Y, rombRect.Width, rombRect.Height));
										g.DrawPolygon(pen, tielineRombusPolygon);
									}

									// Icons are blitted into the inner 12 × 12 pixel area of the
									// 16-pixel cell.
									currentCenteredRectInViewForGraphics.Inflate(-2, -2);
									// The Anded blend mode applies to every blit inside this using
									// block.
									using (bitmap.PushParameters(RenderBitmapBlendMode.Anded))
									{

										// The state checks run in a fixed order, and each match
										// blits once and moves on to the next row. A source that
										// is both the physical and the primary one therefore shows
										// the physical-source icon.
										if (currentTargetSignal.SourcePhysical == currentSourceSignal.Rsn)
										{
											// For the physical source, the icon depends on the
											// primary source. A virtual primary gives the
											// physical-virtual icon. A blind primary, or this row
											// being the target's default blind source, gives the
											// blind icon unless the target is locked.
											if (currentTargetSignal.SourcePrimary != 0)
											{
												var primarySource = signalHolder[currentTargetSignal.SourcePrimary];
												if (primarySource != null)
												{
													if (primarySource.IsVirtual)
														xPointImage = VirtualPhysicalBitmap;
													else if (primarySource.IsBlindSource || currentTargetSignal.DefaultBlindSource == currentSourceSignal.Rsn)
														if (!currentTargetSignal.IsLockedTarget)
															xPointImage = BlindBitmap;
												}
											}
											bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, xPointImage);
											// A connection icon clears the flag, so in recording
											// mode no vertical source label is drawn for this
											// column.
											cellLineStarted = false;
											continue;
										}
										// Virtual-source match: the physical-virtual icon when the
										// target also has a different non-zero physical source,
										// otherwise the plain virtual icon.
										if (currentTargetSignal.SourceVirtual == currentSourceSignal.Rsn)
										{
											if (currentTargetSignal.SourcePhysical != 0 && currentTargetSignal.SourcePhysical != currentTargetSignal.SourceVirtual)
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, VirtualPhysicalBitmap);
											else
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, VirtualBitmap);
											cellLineStarted = false;
											continue;
										}
										if (currentTargetSignal.SourcePrimary == currentSourceSignal.Rsn)
										{
											// A pair joined only by a tieline fills its diamond in
											// dark magenta instead of using an icon.
											if (tielineRombusPolygon != null)
											{
												g.FillPolygon(Drw2D.Brushes.DarkMagenta, tielineRombusPolygon);
											}
											else if (currentSourceSignal.IsVirtual || currentTargetSignal.IsVirtual)
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, VirtualBitmap);

											else
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, xPointImage);

											cellLineStarted = false;
											continue;
										}
										// Only an effective source that differs from both the
										// virtual and the physical source gets an icon here. A row
										// equal to either of those was already marked by the
										// branches above.
										if (currentTargetSignal.SourceEffective == currentSourceSignal.Rsn)
										{
											if (currentTargetSignal.SourceVirtual != currentTargetSignal.SourceEffective && currentTargetSignal.SourceEffective != currentTargetSignal.SourcePhysical)
											{
												if (tielineLink)
													bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, TielineBitmap);
												else if (currentTargetSignal.IsVirtual)
													bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, VirtualBitmap);
												else
													bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, EffectiveBitmap);

												cellLineStarted = false;
												continue;
											}
										}

										// Blind rules: when the target's primary source is a blind
										// source in this view, the row of its default blind source
										// gets the source-blind icon. These matches leave the
										// label flag as it was.
										if (blindSources.Contains(currentTargetSignal.SourcePrimary))
										{
											if (currentTargetSignal.DefaultBlindSource == currentSourceSignal.Rsn)
											{
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, SourceBlindBitmap);
												continue;
											}
										}

										// A blind source row is marked only for targets that have
										// no default blind source. In both cases no further rule
										// is checked for this cell.
										if (currentSourceSignal.IsBlindSource)
										{
											if (currentTargetSignal.DefaultBlindSource == 0)
												bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, SourceBlindBitmap);
											continue;
										}

										// The last case: the row is the target's default blind
										// source and none of the checks above matched.
										if (currentTargetSignal.DefaultBlindSource == currentSourceSignal.Rsn)
											bitmap.Blit(currentCenteredRectInViewForGraphics.X, currentCenteredRectInViewForGraphics.Y, SourceBlindBitmap);

									}
								}
							}
						}
					}
					else
					{
						cellLineStarted = false;
					}

					// Blue label printing on top
					if (currentTargetSignal != null)
					{
						// A label is drawn either while recording, when no connection icon
						// appeared in this column's painted rows, or while replaying, when an
						// earlier paint recorded one for this column.
						if ((_storeDrawnSourceNames && cellLineStarted) || (!_storeDrawnSourceNames && _drawnSourceNames[columnIndexInMatrix]))
						{
							var effectiveSource = signalHolder[currentTargetSignal.SourceEffective];
							if (effectiveSource != null)
							{
								var rotatedTextRectInGraphicsSpace = Drw2D.Rectangle.FromLTRB(currentColumnPixelOffset, 0, currentColumnPixelOffset + XpointSize, 0);
								// The text length is measured first. Under the 270° rotation, a
								// point (x, y) lands at bitmap (y, −x), so X = −length and Y =
								// column offset put the label inside the column, reading upward
								// and ending at the top edge.
								rotatedTextRectInGraphicsSpace.Height = Drw2D.Size.Ceiling(g.MeasureString(effectiveSource.Name, panelFont)).Width;
								rotatedTextRectInGraphicsSpace.X = -rotatedTextRectInGraphicsSpace.Bottom;
								rotatedTextRectInGraphicsSpace.Y = currentColumnPixelOffset;
								rotatedTextRectInGraphicsSpace.Width = rotatedTextRectInGraphicsSpace.Bottom;
								rotatedTextRectInGraphicsSpace.Height = XpointSize;

								// The container restores the unrotated transform after the label,
								// so later drawing in the loop is not rotated.
								Drw2D.Drawing2D.GraphicsContainer oldState = g.BeginContainer();
								g.RotateTransform(270);
								g.FillRectangle(backgroundBrush, rotatedTextRectInGraphicsSpace);
								g.DrawString(effectiveSource.Name, panelFont, Drw2D.Brushes.Blue, rotatedTextRectInGraphicsSpace);
								g.EndContainer(oldState);
							}
							_drawnSourceNames[columnIndexInMatrix] = true;
						}
						else if (_storeDrawnSourceNames && !cellLineStarted)
						{
							_drawnSourceNames[columnIndexInMatrix] = false;
						}
					}
					currentColumnPixelOffset += XpointSize;
				}
			}
		}

		/// <summary>
		/// Paints the target header by walking every slot from the first one, one cell to the right
		/// per slot, and drawing only the slots whose column meets the clip. Each slot gets its
		/// rotated label, selection and hover colours and a right-hand separator. The first slot of
		/// each family run also gets a coloured family band across the top.
		/// </summary>
		private void targetsSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			var clipRect = e.ClipRect;
			var bitmap = e.Bitmap;
			var previousFamilyRsn = 0ul;
			bitmap.FillRectangle(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom, this.ItemBackgroundColor);

			// System highlight colours; the inverted pair marks a slot that is both selected and
			// hovered.
			var highlightColor = SystemColors.HighlightColor.ToArgb();
			var highlightTextColor = SystemColors.HighlightTextColor.ToArgb();
			var invertedHighlightColor = SystemColors.HighlightColor.ToArgb().Invert();
			var invertedHighlightTextColor = SystemColors.HighlightTextColor.ToArgb().Invert();

			using (GraphicsContext graphicsContext = AllocateGraphics(e.Bitmap))
			using (Drw2D.StringFormat format = new Drw2D.StringFormat(Drw2D.StringFormat.GenericDefault))
			using (Drw2D.StringFormat frameFormat = new Drw2D.StringFormat(Drw2D.StringFormat.GenericDefault))
			using (var panelFont = CreateSignalFont())
			{
				var g = graphicsContext.Graphics;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
				g.SmoothingMode = Drw2D.Drawing2D.SmoothingMode.None;

				format.Alignment = Drw2D.StringAlignment.Near;// Origin is upper left corner of this surface which now is 90 deg rotated.
				format.LineAlignment = Drw2D.StringAlignment.Center;
				format.FormatFlags = Drw2D.StringFormatFlags.LineLimit;

				frameFormat.Alignment = Drw2D.StringAlignment.Center;// Origin is upper left corner of this surface which now is 90 deg rotated.
				frameFormat.LineAlignment = Drw2D.StringAlignment.Center;

				// Column rectangle of slot 0 in view pixels, moved right by XpointSize per slot.
				// Slots scrolled out of view sit at negative X and fail the clip test.
				var viewportRect = this.targetsSurface.WorldToView(new IntegerRect(0, 0, XpointSize, bitmap.PixelHeight));
				var viewportRectGdi = new Drw2D.Rectangle(viewportRect.X, viewportRect.Y, viewportRect.Width, viewportRect.Height);
				for (var i = 0; i < _matrix.TargetCount; i++)
				{
					var virtualTargetIndex = GetTargetIndexAt(i);
					Signal currentSignal = null;
					var viewportRectInWorldSpace = new IntegerRect(viewportRect.X, 0, XpointSize, bitmap.PixelHeight);
					ColorArgb foregroundColor = ColorArgb.Black;
					ColorArgb backgroundColor = ColorArgb.Transparent;
					bool highlightRow = false;
					string name = string.Empty;

					// A negative index is a collapsed family header, and −index − 1 recovers a
					// member so the header can show the family name and colours. Example: region
					// (3, 4) yields −7, which decodes to member 6.
					if (virtualTargetIndex < 0)
					{
						currentSignal = _matrix.GetTarget(-virtualTargetIndex - 1);
						highlightRow = true;
					}
					else
					{
						currentSignal = _matrix.GetTarget(virtualTargetIndex);

						if (currentSignal != null)
						{
							name = this.GetSignalLabel(currentSignal);
							if (UserSettings.Instance.ViewLabelIndex != 0 && UserSettings.Instance.ViewSpecialLabelColor)
								foregroundColor = System.Windows.Media.Colors.Teal.ToArgb();
						}
					}

					// For the second and later members of a family, the fill rectangle starts
					// below the family band, so the selection colour does not paint over the band.
					if (viewportRectInWorldSpace.X >= clipRect.Left && viewportRectInWorldSpace.X <= clipRect.Right && previousFamilyRsn != 0 && GetTargetFamilyRsn(i) == previousFamilyRsn && !highlightRow)
					{
						viewportRectInWorldSpace.Y += XpointSize;
						viewportRectInWorldSpace.Height -= FamilyRectHeight;
						viewportRectInWorldSpace.Width -= 1;
					}
					// Only columns that meet the clip are drawn, but every slot still runs the
					// family bookkeeping below.
					if (viewportRect.IntersectsWith(clipRect))
					{
						var extraSize = 0;
						// A header slot shows "+ " followed by the family name in the family's
						// colours; clicking it expands the family.
						if (currentSignal != null && highlightRow == true && currentSignal.HasFamily)
						{
							var family = currentSignal.Family;
							name = "+ " + family.Name;
							var rowBackgroundColor = family.BackgroundColor;
							var rowForegroundColor = family.ForegroundColor;
							backgroundColor = rowBackgroundColor;
							foregroundColor = rowForegroundColor;
						}

						// Selection wins over hover. A slot that is selected and hovered gets the
						// inverted highlight, a selected slot gets the system highlight, and a
						// slot that is only hovered gets white on black.
						if (this.IsTargetSlotSelected(i))
						{
							if (_highlightedPoint.X == i)
							{
								backgroundColor = invertedHighlightColor;
								foregroundColor = invertedHighlightTextColor;
							}
							else
							{
								backgroundColor = highlightColor;
								foregroundColor = highlightTextColor;
							}
						}
						else if (_highlightedPoint.X == i)
						{
							backgroundColor = System.Windows.Media.Colors.Black.ToArgb();
							foregroundColor = System.Windows.Media.Colors.White.ToArgb();
						}
						if (backgroundColor != System.Windows.Media.Colors.Transparent.ToArgb())
							bitmap.FillRectangle(viewportRectInWorldSpace, backgroundColor);

						// In rotated space, X = −PixelHeight maps to the bitmap's bottom edge.
						// Near-aligned names therefore start at the bottom and read upward, one
						// pixel right of the column's left edge.
						var gdiViewportRect = new Drw2D.Rectangle(-bitmap.PixelHeight, viewportRectInWorldSpace.X + 1, viewportRectInWorldSpace.Height, XpointSize);

						Drw2D.Drawing2D.GraphicsContainer oldState = g.BeginContainer();
						g.RotateTransform(270);
						g.DrawString(name, panelFont, new Drw2D.SolidBrush(foregroundColor.ToDrawingColor()), gdiViewportRect, format);
						g.EndContainer(oldState);

						if (currentSignal != null && currentSignal.HasFamily)
							extraSize = XpointSize;

						// For family members the separator starts below the family band; header
						// slots and signals without a family draw it at full height.
						var top = highlightRow ? viewportRect.Top : viewportRect.Top + extraSize;
						bitmap.DrawLine(viewportRect.Right - 1, top, viewportRect.Right - 1, viewportRect.Bottom, LineColor);
					}

					// Get vertical family rect
					if (currentSignal != null && currentSignal.HasFamily && currentSignal.FamilyRsn != previousFamilyRsn && !highlightRow)
					{
						var family = currentSignal.Family;
						var familyName = family.Name;
						var familyRect = new IntegerRect(viewportRect.X, 0, 0, FamilyRectHeight);
						var textSize = Drw2D.Size.Ceiling(g.MeasureString(familyName, panelFont));
						// The band is drawn only on the first slot of a family run, where nothing
						// of the family lies before it, so its width covers the whole family.
						// Example: 4 members give 4 × 16 − 3 = 61 pixels.
						familyRect.Width = (GetTargetFamilyRegion(virtualTargetIndex) * XpointSize) - 3;
						if (familyRect.IntersectsWith(clipRect))
						{
							var drawRect = new Drw2D.Rectangle(familyRect.X, familyRect.Y, familyRect.Width, familyRect.Height);

							// A name too wide for the band falls back to the family nick. If the
							// nick is also too wide, the band is drawn without text.
							if (textSize.Width >= familyRect.Width)
							{
								familyName = family.Nick;
								textSize = Drw2D.Size.Ceiling(g.MeasureString(familyName, panelFont));
								if (textSize.Width >= familyRect.Width)
								{
									familyName = null;
								}
							}
							bitmap.FillRectangle(familyRect, family.BackgroundColor);
							if (familyName != null)
							{
								using (var brush = new Drw2D.SolidBrush(family.ForegroundColor.ToDrawingColor()))
									g.DrawString(familyName, panelFont, brush, drawRect, frameFormat);
							}
							bitmap.DrawRectangle(familyRect.Left - 1, familyRect.Top, familyRect.Right, familyRect.Bottom, ColorArgb.Black);
						}
					}
					// The family of this slot decides whether the next slot starts a new band.
					previousFamilyRsn = currentSignal != null ? currentSignal.FamilyRsn : 0;
					viewportRect.X += XpointSize;
					viewportRectGdi.X += XpointSize;
				}
			}
		}

		/// <summary>
		/// Row version of targetsSurface_Paint. Slots go downward one cell each, and names are
		/// drawn unrotated and right-aligned. Separators run along the bottom of each row, and
		/// family bands sit along the left edge with their names rotated.
		/// </summary>
		private void sourcesSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			var clipRect = e.ClipRect;
			var bitmap = e.Bitmap;
			var previousFamilyRsn = 0ul;
			bitmap.FillRectangle(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom, this.ItemBackgroundColor);

			var highlightColor = SystemColors.HighlightColor.ToArgb();
			var highlightTextColor = SystemColors.HighlightTextColor.ToArgb();
			var invertedHighlightColor = SystemColors.HighlightColor.ToArgb().Invert();
			var invertedHighlightTextColor = SystemColors.HighlightTextColor.ToArgb().Invert();

			using (GraphicsContext graphicsContext = AllocateGraphics(e.Bitmap))
			using (Drw2D.StringFormat format = new Drw2D.StringFormat(Drw2D.StringFormat.GenericDefault))
			using (Drw2D.StringFormat frameFormat = new Drw2D.StringFormat(Drw2D.StringFormat.GenericDefault))
			using (var panelFont = CreateSignalFont())
			{
				var g = graphicsContext.Graphics;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
				g.SmoothingMode = Drw2D.Drawing2D.SmoothingMode.None;

				format.Alignment = Drw2D.StringAlignment.Far;
				format.LineAlignment = Drw2D.StringAlignment.Center;
				format.FormatFlags = Drw2D.StringFormatFlags.LineLimit;

				frameFormat.Alignment = Drw2D.StringAlignment.Center;
				frameFormat.LineAlignment = Drw2D.StringAlignment.Center;

				var viewportRect = this.sourcesSurface.WorldToView(new IntegerRect(0, 0, bitmap.PixelWidth, XpointSize));
				var viewportRectGdi = new Drw2D.Rectangle(viewportRect.X, viewportRect.Y, viewportRect.Width, viewportRect.Height);

				for (int i = 0; i < _matrix.SourceCount; i++)
				{
					var virtualSourceIndex = GetSourceIndexAt(i);
					Signal currentSignal = null;
					// The row fill is FamilyRectHeight tall, so it stops above the separator drawn
					// on the cell's last pixel row.
					var viewportRectInWorldSpace = new IntegerRect(0, viewportRect.Y, bitmap.PixelWidth, FamilyRectHeight);
					ColorArgb foregroundColor = ColorArgb.Black;
					ColorArgb backgroundColor = ColorArgb.Transparent;
					bool highlightRow = false;
					string name = string.Empty;

					if (virtualSourceIndex < 0)
					{
						currentSignal = _matrix.GetSource(-virtualSourceIndex - 1);
						highlightRow = true;
					}
					else
					{
						currentSignal = _matrix.GetSource(virtualSourceIndex);

						if (currentSignal != null)
						{
							name = this.GetSignalLabel(currentSignal);
							if (UserSettings.Instance.ViewLabelIndex != 0 && UserSettings.Instance.ViewSpecialLabelColor)
								foregroundColor = System.Windows.Media.Colors.Teal.ToArgb();
						}
					}

					// For later members of a family, the fill and the text area start to the right
					// of the family band.
					if (viewportRectInWorldSpace.Y >= clipRect.Top && viewportRectInWorldSpace.Y <= clipRect.Bottom && previousFamilyRsn != 0 && GetSourceFamilyRsn(i) == previousFamilyRsn && !highlightRow)
					{
						viewportRectInWorldSpace.X += XpointSize;
						viewportRectInWorldSpace.Width -= FamilyRectHeight;
						viewportRectGdi.X = XpointSize;
						viewportRectGdi.Width = viewportRectInWorldSpace.Width;
					}

					if (viewportRect.IntersectsWith(clipRect))
					{
						var extraSize = 0;
						if (highlightRow == true && currentSignal.HasFamily)
						{
							var family = currentSignal.Family;
							name = "+ " + family.Name;
							var rowBackgroundColor = family.BackgroundColor;
							var rowForegroundColor = family.ForegroundColor;
							backgroundColor = rowBackgroundColor;
							foregroundColor = rowForegroundColor;
						}

						if (this.IsSourceSlotSelected(i))
						{
							if (_highlightedPoint.Y == i)
							{
								backgroundColor = invertedHighlightColor;
								foregroundColor = invertedHighlightTextColor;
							}
							else
							{
								backgroundColor = highlightColor;
								foregroundColor = highlightTextColor;
							}
						}
						else if (_highlightedPoint.Y == i)
						{
							backgroundColor = System.Windows.Media.Colors.Black.ToArgb();
							foregroundColor = System.Windows.Media.Colors.White.ToArgb();
						}
						if (backgroundColor != System.Windows.Media.Colors.Transparent.ToArgb())
							bitmap.FillRectangle(viewportRectInWorldSpace, backgroundColor);

						{
							g.DrawString(name, panelFont, new Drw2D.SolidBrush(foregroundColor.ToDrawingColor()), viewportRectGdi, format);
						}

						if (currentSignal != null && currentSignal.HasFamily)
							extraSize = XpointSize;

						var left = highlightRow ? viewportRect.Left : viewportRect.Left + extraSize;
						bitmap.DrawLine(left, viewportRect.Bottom - 1, viewportRect.Right, viewportRect.Bottom - 1, LineColor);
					}

					// Get horizontal family rect
					if (currentSignal != null && currentSignal.HasFamily && currentSignal.FamilyRsn != previousFamilyRsn && !highlightRow)
					{
						var family = currentSignal.Family;
						var familyName = family.Name;
						// A vertical band at the left edge; its height covers the family the same
						// way the target band's width does.
						var familyRect = new IntegerRect(0, viewportRect.Y, FamilyRectHeight, 0);
						var textSize = Drw2D.Size.Ceiling(g.MeasureString(familyName, panelFont));
						familyRect.Height = (GetSourceFamilyRegion(virtualSourceIndex) * XpointSize) - 3;
						if (familyRect.IntersectsWith(clipRect))
						{
							if (textSize.Width >= familyRect.Height)
							{
								familyName = family.Nick;
								textSize = Drw2D.Size.Ceiling(g.MeasureString(familyName, panelFont));
								if (textSize.Width >= familyRect.Height)
								{
									familyName = null;
								}
							}
							bitmap.FillRectangle(familyRect, family.BackgroundColor);
							if (familyName != null)
							{
								// With the 270° rotation, X = −Bottom and width = band height lay
								// the text along the band, reading upward within the band's
								// 15-pixel strip.
								var rotatedDrawRect = new Drw2D.Rectangle(-familyRect.Bottom, 0, familyRect.Height, familyRect.Width);
								Drw2D.Drawing2D.GraphicsContainer oldState = g.BeginContainer();
								g.RotateTransform(270);
								using (var brush = new Drw2D.SolidBrush(family.ForegroundColor.ToDrawingColor()))
									g.DrawString(familyName, panelFont, brush, rotatedDrawRect, frameFormat);
								g.EndContainer(oldState);
							}

							bitmap.DrawRectangle(familyRect.Left, familyRect.Top - 1, familyRect.Right, familyRect.Bottom, ColorArgb.Black);
						}
					}
					previousFamilyRsn = currentSignal != null ? currentSignal.FamilyRsn : 0;
					viewportRect.Y += XpointSize;
					viewportRectGdi.Y += XpointSize;
				}
			}
		}

		#endregion

		#region User interaction

		/// <summary>
		/// Maxima count scroll steps in whole cells. Example: 100 targets in a 320-pixel viewport
		/// show 20 cells, so scrollX runs from 0 to 80 with a thumb of 20.
		/// </summary>
		private void matrixSurface_ViewportSizeChanged(object sender, RoutedPropertyChangedEventArgs<IntegerSize> e)
		{
			var matrixDim = GetMatrixDimensions();
			var newWidthValue = e.NewValue.Width / XpointSize;
			var newHeightValue = e.NewValue.Height / XpointSize;

			this.scrollX.Maximum = matrixDim.Width - newWidthValue;
			this.scrollY.Maximum = matrixDim.Height - newHeightValue;

			this.scrollX.ViewportSize = newWidthValue;
			this.scrollY.ViewportSize = newHeightValue;
		}

		/// <summary>
		/// A click on a cell connects the clicked source to the clicked target, or to every
		/// selected target when the clicked column is part of the selection. The slots are taken
		/// from positions relative to the header surfaces, so they match the header selection
		/// numbers.
		/// </summary>
		private void matrixSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._isReadOnly)
			{
				// Blink the lock button if read only
				Image img = matrixLockToggleButton.Template.FindName("PART_Image", matrixLockToggleButton) as Image;
				if (img != null)
					img.BeginAnimation(OpacityProperty, _blinkAnimation);
			}
			else
			{
				var pos = e.GetPosition(targetsSurface);
				var targetSlot = GetTargetSlotFromX(pos.X);

				pos = e.GetPosition(sourcesSurface);
				var sourceSlot = GetSourceSlotFromY(pos.Y);

				// A negative result marks a collapsed header, and the check below ignores clicks
				// in such a column or row.
				var targetIndex = GetTargetIndexAt(targetSlot);
				var sourceIndex = GetSourceIndexAt(sourceSlot);

				// Check for valid surface pixel.
				if (targetIndex >= 0 && sourceIndex >= 0)
				{
					var canConnect = true;

					if (this.ConfirmationMode != 0)
					{
						IEnumerable<ChangeConfirmationItem> confirmationItems = null;
						var signalHolder = Kernel.Instance.Signals;

						// The confirmation covers the same targets that the click will connect:
						// all distinct selected slots, or only the clicked one.
						if (IsTargetSlotSelected(targetSlot))
						{
							// Multiple targets selected
							if (ConfirmationMode == 1)
							{
								// Lists every selected target whose current primary source differs
								// from the clicked source, and shows "None" for a target that has
								// no current source.
								confirmationItems = _selectedTargetSlots
									.Distinct()
									.Select(slot => new { slot, index = GetTargetIndexAt(slot) })
									.Where(a => a.index >= 0)
									.Select(a => new { a, targetSignal = _matrix.GetTarget(a.index) })
									.Select(a => new { a, sourceSignal = _matrix.GetSource(sourceIndex) })
									.Where(a => a.a.targetSignal != null && a.sourceSignal != null)
									.Select(a => new { a, currentSourceSignal = signalHolder[a.a.targetSignal.SourcePrimary] })
									.Where(a => a.currentSourceSignal != a.a.sourceSignal)
									.Select(a => new ChangeConfirmationItem(a.a.a.targetSignal.Name, a.currentSourceSignal == null ? "None" : a.currentSourceSignal.Name, a.a.sourceSignal.Name, a.a.a.targetSignal.IsLockedTarget));
							}
							else
							{
								// Same as above, but targets whose current primary is a blind
								// source are left out of the question; they are still connected
								// below.
								confirmationItems = _selectedTargetSlots
									.Distinct()
									.Select(slot => new { slot, index = GetTargetIndexAt(slot) })
									.Where(a => a.index >= 0)
									.Select(a => new { a, targetSignal = _matrix.GetTarget(a.index) })
									.Select(a => new { a, sourceSignal = _matrix.GetSource(sourceIndex) })
									.Where(a => a.a.targetSignal != null && a.sourceSignal != null)
									.Select(a => new { a, currentSourceSignal = signalHolder[a.a.targetSignal.SourcePrimary] })
									.Where(a => a.currentSourceSignal == null || !a.currentSourceSignal.IsBlindSource)
									.Where(a => a.currentSourceSignal != a.a.sourceSignal)
									.Select(a => new ChangeConfirmationItem(a.a.a.targetSignal.Name, a.currentSourceSignal == null ? "None" : a.currentSourceSignal.Name, a.a.sourceSignal.Name, a.a.a.targetSignal.IsLockedTarget));
							}
						}
						else // Single target selected using left mouse click
						{
							var targetSignal = _matrix.GetTarget(targetIndex);
							var sourceSignal = _matrix.GetSource(sourceIndex);

							if (targetSignal != null && sourceSignal != null)
							{
								var currentSourceSignal = signalHolder[targetSignal.SourcePrimary];

								if (currentSourceSignal != sourceSignal)
								{
									// Mode 1 always asks, and mode 2 asks only when the current
									// source is not a blind source. When there is no current
									// source, any non-zero mode asks.
									if (currentSourceSignal != null)
									{
										if (ConfirmationMode == 1 || (ConfirmationMode == 2 && !currentSourceSignal.IsBlindSource))
										{
											confirmationItems = new ChangeConfirmationItem(targetSignal.Name, currentSourceSignal.Name, sourceSignal.Name, targetSignal.IsLockedTarget).ToEnumerable();
										}
									}
									else
									{
										confirmationItems = new ChangeConfirmationItem(targetSignal.Name, "None", sourceSignal.Name, targetSignal.IsLockedTarget).ToEnumerable();
									}
								}
							}
						}

						// The WinForms dialog is parented to the WPF window through its handle.
						// Cancel stops every connection of this click.
						if (confirmationItems != null && confirmationItems.Any())
						{
							using (var form = new Dialog_MatrixConfirmation(confirmationItems))
							{
								form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
								if (form.ShowDialog(new Win32Window(this.GetWindowHandle())) == System.Windows.Forms.DialogResult.Cancel)
									canConnect = false;
							}
						}
					}

					if (canConnect && _panelContext != null)
					{
						IEnumerable<Remote.Messages.Message> connectMessages = null;
						if (IsTargetSlotSelected(targetSlot))
						{
							// LINQ runs deferred here, so the selection is read when the receiver
							// enumerates the messages. Slots whose target number is 0 are skipped.
							connectMessages = _selectedTargetSlots
								.Distinct()
								.Select(slot => new { slot, index = GetTargetIndexAt(slot) })
								.Where(a => a.index >= 0)
								.Select(a => new { a, rsn = _matrix.GetTargetRsn(a.index) })
								.Where(a => a.rsn != 0)
								.Select(a => new XpointConnectMessage(a.rsn, _matrix.GetSourceRsn(sourceIndex), _matrix.Rsn) as Remote.Messages.Message);
						}
						else
						{
							connectMessages = new XpointConnectMessage(_matrix.GetTargetRsn(targetIndex), _matrix.GetSourceRsn(sourceIndex), _matrix.Rsn).ToEnumerable().Cast<Remote.Messages.Message>();
						}
						_panelContext.RaiseDispatchRemoteMessage(this, connectMessages);
					}
				}
			}

		}

		private void matrixSurface_MouseMove(object sender, MouseEventArgs e)
		{
			Point posWorldSpace = e.GetPosition(matrixSurface);
			var matrixOffsetPoint = this.matrixSurface.WorldToView((int)posWorldSpace.X, (int)posWorldSpace.Y);
			matrixOffsetPoint.X += this.matrixSurface.HorizontalOffset;
			matrixOffsetPoint.Y += this.matrixSurface.VerticalOffset;

			// Offsets are whole multiples of XpointSize. Adding the offset in pixels here and
			// offset / XpointSize in slots below gives the same slot numbers as GetTargetSlotFromX
			// and GetSourceSlotFromY, which lets the header paints compare hover and selection
			// slots.
			var sourceSlot = matrixOffsetPoint.Y / XpointSize;
			var targetSlot = matrixOffsetPoint.X / XpointSize;

			// For the source we only care about the scrolled index
			var sourceSlotAbs = sourceSlot + this.sourcesSurface.VerticalOffset / XpointSize;
			var targetSlotAbs = targetSlot + this.targetsSurface.HorizontalOffset / XpointSize;

			_highlightedPoint = new IntegerPoint(targetSlotAbs, sourceSlotAbs);

			// If a point is highlighted we have to invalidate the surfaces
			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();

			// Update the external adorner that highlights the matrix surface.
			_highlightingAdorner.Update(targetSlot * XpointSize, sourceSlot * XpointSize);
		}

		/// <summary>
		/// Hovering the targets header highlights a whole column, so the row part of the point is
		/// −1.
		/// </summary>
		private void targetsSurface_MouseMove(object sender, MouseEventArgs e)
		{
			Point pos = e.GetPosition(targetsSurface);
			int targetSlot = this.targetsSurface.WorldToViewX((int)pos.X);
			// The slot includes the offset once here, and the stored point adds offset /
			// XpointSize again, which matches GetTargetSlotFromX.
			targetSlot = (targetSlot + this.targetsSurface.HorizontalOffset) / XpointSize;

			int targetSlotAbs = targetSlot + this.targetsSurface.HorizontalOffset / XpointSize;

			// For the target surface we only highlight a column (not a single point)
			this.targetsSurface.Invalidate();

			// Invalidate the other one if needed because the highlighted column / row rectangles are diferent
			if (_highlightedPoint.Y >= 0)
			{
				this.sourcesSurface.Invalidate();
			}

			_highlightedPoint = new IntegerPoint(targetSlotAbs, -1);

			// Update the external adorner that highlights the matrix surface.
			_highlightingAdorner.Update(targetSlot * XpointSize, -1);

			// Invalidate to make sure the highlighted column rect gets drawn
			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();
		}

		private void sourcesSurface_MouseMove(object sender, MouseEventArgs e)
		{
			Point pos = e.GetPosition(sourcesSurface);
			int sourceSlot = this.sourcesSurface.WorldToViewY((int)pos.Y);
			sourceSlot = (sourceSlot + this.sourcesSurface.VerticalOffset) / XpointSize;

			// For the source surface we only highlight a row (not a single point)
			this.sourcesSurface.Invalidate();

			if (_highlightedPoint.X >= 0)
			{
				this.targetsSurface.Invalidate();
			}

			_highlightedPoint = new IntegerPoint(-1, sourceSlot + this.sourcesSurface.VerticalOffset / XpointSize);

			// Update the external adorner that highlights the matrix surface.
			_highlightingAdorner.Update(-1, sourceSlot * XpointSize);

			// Invalidate to make sure the highlighted row rect gets drawn
			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();
		}

		/// <summary>
		/// Clears the hover state. It uses the adorner, so it needs MatrixView_Loaded to have run
		/// first.
		/// </summary>
		private void RemoveHighlighting()
		{
			_highlightedPoint = new IntegerPoint(-1, -1);

			// Remove the external adorner
			_highlightingAdorner.Update(-1, -1);

			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();
		}

		private void targetsSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._matrix != null)
			{
				var pos = e.GetPosition(this.targetsSurface);
				var slot = GetTargetSlotFromX(pos.X);

				var index = GetTargetIndexAt(slot);
				// A click on a collapsed header expands that family again.
				if (index < 0)
				{
					RemoveCollapsedTargets(slot);
				}
				else
				{
					Signal t = _matrix.GetTarget(index);
					// A click inside the family band of a member collapses the whole family into
					// one slot, placed at its first member's slot by subtracting the members
					// before it. Example: members in slots 3 to 6 and a click on slot 5 give
					// before = 2 and count = 4, so the region is (3, 4).
					if (t != null && t.HasFamily && pos.Y < FamilyRectHeight)
					{
						int before = 0;
						int count = GetTargetFamilyRegion(index, ref before);
						if (count > 0)
						{
							AddCollapsedTargets(slot - before, count);
						}
					}
					else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift &&
						_selectedTargetSlots.Any()) // shift+left click
					{
						// The anchor is fixed by the first Shift+click and kept across later ones,
						// so repeated Shift+clicks resize the range around it. Example: selection
						// [5] and a Shift+click on slot 2 give anchor 5 and the range 2..5
						// reversed to 5, 4, 3, 2.
						if (_firstShiftSelectedSlot < 0)
						{
							_firstShiftSelectedSlot = _selectedTargetSlots.Last();
						}

						var targetSlot = slot;
						var initialTargetSlot = _firstShiftSelectedSlot;

						var min = Math.Min(targetSlot, initialTargetSlot);
						var max = Math.Max(targetSlot, initialTargetSlot);
						var range = Enumerable.Range(min, max - min + 1);

						if (targetSlot < initialTargetSlot)
						{
							range = range.Reverse();
						}

						// Without Ctrl the range replaces the selection.
						if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
						{
							_selectedTargetSlots.Clear();
						}

						// With Ctrl the range is appended to the existing selection, and
						// duplicates can appear. Consumers call Distinct before use.
						_selectedTargetSlots.AddRange(range);
					}
					else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) // ctrl+left click
					{
						if (this.IsTargetSlotSelected(slot))
						{
							this.SingleDeSelectTargetSlot(slot);
						}
						else
						{
							this.SingleSelectTargetSlot(slot);
						}
						_firstShiftSelectedSlot = -1;
					}
					else
					{
						SingleSelectTargetSlot(slot);
						_firstShiftSelectedSlot = -1;
					}
				}
				targetsSurface.Invalidate();
				matrixSurface.Invalidate();
			}
		}

		/// <summary>
		/// Sources allow a single selected slot. Ctrl+click on that slot clears it, and Ctrl+click
		/// elsewhere moves the selection there.
		/// </summary>
		private void sourcesSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._matrix != null)
			{
				var pos = e.GetPosition(this.sourcesSurface);
				var slot = GetSourceSlotFromY(pos.Y);

				var index = GetSourceIndexAt(slot);
				if (index < 0)
				{
					RemoveCollapsedSources(slot);
				}
				else
				{
					Signal t = _matrix.GetSource(index);
					if (t != null && t.HasFamily && pos.X < FamilyRectHeight)
					{
						int before = 0;
						int count = GetSourceFamilyRegion(index, ref before);
						if (count > 0)
						{
							AddCollapsedSources(slot - before, count);
						}
					}
					else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
					{
						if (this.IsSourceSlotSelected(slot))
						{
							this.SingleDeSelectSourceSlot(slot);
						}
						else
						{
							this.SingleSelectSourceSlot(slot);
						}
					}
					else
					{
						SingleSelectSourceSlot(slot);
					}
				}
				sourcesSurface.Invalidate();
				matrixSurface.Invalidate();
			}
		}

		private bool IsTargetSlotSelected(int slot)
		{
			return _selectedTargetSlots.Contains(slot);
		}

		private bool IsSourceSlotSelected(int slot)
		{
			return slot == _selectedSourceSlot;
		}

		private void SingleSelectTargetSlot(int slot)
		{
			_selectedTargetSlots.Clear();
			_selectedTargetSlots.Add(slot);
		}

		private void SingleDeSelectTargetSlot(int slot)
		{
			if (_selectedTargetSlots.Contains(slot))
			{
				_selectedTargetSlots.Remove(slot);
			}
		}

		private void SingleSelectSourceSlot(int slot)
		{
			_selectedSourceSlot = slot;
		}

		/// <summary>
		/// The slot argument is not consulted; the single source selection is cleared.
		/// </summary>
		private void SingleDeSelectSourceSlot(int slot)
		{
			_selectedSourceSlot = -1;
		}

		private void findTargetButton_Click(object sender, RoutedEventArgs e)
		{
			_foundTargetIndex = -1;
			this.FindNextTarget();
		}

		private void findSourceButton_Click(object sender, RoutedEventArgs e)
		{
			_foundSourceIndex = -1;
			this.FindNextSource();
		}

		/// <summary>
		/// Without a current hit, it asks for the text, prefilled with the last one, and starts at
		/// the first selected slot's index or at 0. Otherwise it continues one past the last hit.
		/// The search is a case-insensitive substring match on the displayed label, forward only
		/// without wrapping, and it scrolls to and selects the first match.
		/// </summary>
		private void FindNextTarget()
		{
			if (_foundTargetIndex < 0)
			{
				using (var dialog = new Dialog_Find(_targetLabelToFind))
				{
					if (dialog.ShowDialog(new Win32Window(this.GetWindowHandle())) == System.Windows.Forms.DialogResult.OK)
					{
						this._isSourceToFind = false;
						_targetLabelToFind = dialog.FindString;

						if (_selectedTargetSlots.Any())
						{
							// The selection holds slots, so the first one is converted to a signal
							// index before searching.
							_foundTargetIndex = GetTargetIndexAt(_selectedTargetSlots.First());
						}
						else
						{
							_foundTargetIndex = 0;
						}
					}
					else
						return;
				}
			}
			else
			{
				_foundTargetIndex++;
			}

			for (var i = _foundTargetIndex; i < _matrix.TargetCount; i++)
			{
				var t = _matrix.GetTarget(i);
				if (t != null && this.GetSignalLabel(t).IndexOf(_targetLabelToFind, StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					this.ScrollToTarget(t.Rsn);
					_foundTargetIndex = i;
					break;
				}
			}
		}

		private void FindNextSource()
		{
			if (_foundSourceIndex < 0)
			{
				using (var dialog = new Dialog_Find(_sourceLabelToFind))
				{
					if (dialog.ShowDialog(new Win32Window(this.GetWindowHandle())) == System.Windows.Forms.DialogResult.OK)
					{
						this._isSourceToFind = true;
						_sourceLabelToFind = dialog.FindString;

						if (_selectedSourceSlot >= 0)
						{
							_foundSourceIndex = GetSourceIndexAt(_selectedSourceSlot);
						}
						else
						{
							_foundSourceIndex = 0;
						}
					}
					else
						return;
				}
			}
			else
			{
				_foundSourceIndex++;
			}

			for (var i = _foundSourceIndex; i < _matrix.SourceCount; i++)
			{
				var t = _matrix.GetSource(i);
				if (t != null && this.GetSignalLabel(t).IndexOf(_sourceLabelToFind, StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					this.ScrollToSource(t.Rsn);
					_foundSourceIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Example: scroll value 10 and a width of 320 give a visible range of 160 to 480. Slot 29
		/// (464 to 480) is visible; slot 30 (480 to 496) is not.
		/// </summary>
		private bool IsTargetVisible(int slot)
		{
			var position = GetScrollPosition();
			var min = -position.X * XpointSize;
			var max = min + targetsSurface.ActualWidth;
			slot *= XpointSize;
			return slot >= min && slot + XpointSize <= max;
		}

		private bool IsSourceVisible(int slot)
		{
			var position = GetScrollPosition();
			var min = -position.Y * XpointSize;
			var max = min + sourcesSurface.ActualHeight;
			slot *= XpointSize;
			return slot >= min && slot + XpointSize <= max;
		}

		/// <summary>
		/// The matrix and the targets header get the same pixel offset, which keeps the columns
		/// aligned; value 10 becomes 160 pixels.
		/// </summary>
		private void scrollX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var offset = (int)e.NewValue * XpointSize;

			this.matrixSurface.HorizontalOffset = offset;
			this.targetsSurface.HorizontalOffset = offset;

			this.targetsSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		private void scrollY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var offset = (int)e.NewValue * XpointSize;

			this.matrixSurface.VerticalOffset = offset;
			this.sourcesSurface.VerticalOffset = offset;

			this.sourcesSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		/// <summary>
		/// Entering a scroll bar clears the hover. MatrixView_MouseLeave does not read its
		/// arguments, so nulls are passed.
		/// </summary>
		private void scrollBar_MouseEnter(object sender, MouseEventArgs e)
		{
			// Remove highlight
			this.MatrixView_MouseLeave(null, null);
		}

		/// <summary>
		/// Finds a target's display slot by walking slots and signal indices together: a collapsed
		/// slot uses up its member count of indices, any other slot one index. A target inside a
		/// collapsed family expands that family, and its slot after expansion is returned. The slot
		/// is then scrolled into view if needed and becomes the only selection.
		/// </summary>
		private void ScrollToTarget(ulong targetRsn)
		{
			var slot = new Func<int>(() =>
			{
				Signal t = null;
				var i = 0;
				for (var s = 0; s < _matrix.TargetCount; s++)
				{
					// The probe uses Count 0 because SignalRegion compares by Start only.
					var cindex = _collapsedTargets.BinarySearch(new SignalRegion(s, 0));
					if (cindex >= 0)
					{
						for (var d = 0; d < _collapsedTargets[cindex].Count; d++)
						{
							t = _matrix.GetTarget(i);
							if (t != null && t.Rsn == targetRsn)
							{
								RemoveCollapsedTargets(s);
								// Example: region (3, 4) holds indices 3 to 6. A target at index 5
								// matches at d = 2, so after expansion it sits in slot 3 + 2 = 5.
								s += d;
								return s;
							}
							i++;
						}
					}
					else
					{
						t = _matrix.GetTarget(i);
						if (t != null && t.Rsn == targetRsn)
						{
							return s;
						}
						i++;
					}
				}
				return -1;
			})();

			if (slot >= 0)
			{
				if (!this.IsTargetVisible(slot))
				{
					this.scrollX.Value = slot;
				}

				this.RemoveHighlighting();
				this.SingleSelectTargetSlot(slot);

				this.matrixSurface.Invalidate();
				this.targetsSurface.Invalidate();
			}
		}

		private void ScrollToSource(ulong sourceRsn)
		{
			var slot = new Func<int>(() =>
			{
				Signal t = null;
				var i = 0;
				for (var s = 0; s < _matrix.SourceCount; s++)
				{
					var cindex = _collapsedSources.BinarySearch(new SignalRegion(s, 0));
					if (cindex >= 0)
					{
						for (var d = 0; d < _collapsedSources[cindex].Count; d++)
						{
							t = _matrix.GetSource(i);
							if (t != null && t.Rsn == sourceRsn)
							{
								RemoveCollapsedSources(s);
								s += d;
								return s;
							}
							i++;
						}
					}
					else
					{
						t = _matrix.GetSource(i);
						if (t != null && t.Rsn == sourceRsn)
						{
							return s;
						}
						i++;
					}
				}
				return -1;
			})();

			if (slot >= 0)
			{
				if (!this.IsSourceVisible(slot))
				{
					this.scrollY.Value = slot;
				}

				this.RemoveHighlighting();
				this.SingleSelectSourceSlot(slot);

				this.matrixSurface.Invalidate();
				this.sourcesSurface.Invalidate();
			}
		}

		private Point GetScrollPosition()
		{
			return new Point(-this.scrollX.Value, -this.scrollY.Value);
		}

		private void sourcesSurface_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.jumpToSourceFamilyMenuItem.ItemsSource = this.SignalFamilies;
		}

		/// <summary>
		/// Prepares the context menu. If the clicked slot is in the selection, all selected targets
		/// are used; otherwise only the clicked one. They are split into targets to unlock and
		/// targets to lock, and the menu shows only the items that apply.
		/// </summary>
		private void targetsSurface_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			bool lockNeeded = false, unlockNeeded = false;
			_targetsToLock.Clear();
			_targetsToUnlock.Clear();

			var pos = e.GetPosition(targetsSurface);
			var slot = this.GetTargetSlotFromX(pos.X);
			if (IsTargetSlotSelected(slot))
			{
				// Locked targets go to the unlock list and the rest to the lock list, so a mixed
				// selection shows both items.
				var selectedTargetIndexes = _selectedTargetSlots.Distinct().Select(a => GetTargetIndexAt(a));
				foreach (var index in selectedTargetIndexes)
				{
					// Negative indexes are collapsed family headers.
					if (index >= 0)
					{
						var target = _matrix.GetTarget(index);
						if (target != null)
						{
							if (target.IsLockedTarget)
							{
								_targetsToUnlock.Add(target);
							}
							else
							{
								_targetsToLock.Add(target);
							}
						}
					}
				}

				if (_targetsToLock.Any())
					lockNeeded = true;

				if (_targetsToUnlock.Any())
					unlockNeeded = true;
			}
			else // single target selected
			{
				// A right-click outside the selection acts on that one target only and leaves the
				// selection unchanged.
				var index = GetTargetIndexAt(slot);
				var currentTarget = _matrix.GetTarget(index);
				if (currentTarget != null)
				{
					if (currentTarget.IsLockedTarget)
					{
						_targetsToUnlock.Add(currentTarget);
						unlockNeeded = true;
					}
					else
					{
						_targetsToLock.Add(currentTarget);
						lockNeeded = true;
					}
				}
			}

			this.ResetMasterLockMenuItem(lockNeeded, unlockNeeded);
			// Refilled on every right-click, so the menu lists the kernel's current families.
			this.jumpToTargetFamilyMenuItem.ItemsSource = this.SignalFamilies;
		}

		/// <summary>
		/// Looks for the next target of the chosen family, starting at the slot under the mouse and
		/// wrapping round the list.
		/// </summary>
		private void jumpToTargetFamilyMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = e.OriginalSource as MenuItem;
			var family = menuItem.Header as SignalFamily;
			if (family != null)
			{
				var posX = Mouse.GetPosition(targetsSurface).X;
				var slot = GetTargetSlotFromX(posX);
				var rsn = FindNextTargetSource(slot, family.Rsn);
				if (rsn != 0)
				{
					ScrollToTarget(rsn);
				}
			}
		}

		private void jumpToSourceFamilyMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = e.OriginalSource as MenuItem;
			var family = menuItem.Header as SignalFamily;
			if (family != null)
			{
				var posY = Mouse.GetPosition(sourcesSurface).Y;
				var slot = GetSourceSlotFromY(posY);
				var rsn = FindNextFamilySource(slot, family.Rsn);
				if (rsn != 0)
				{
					ScrollToSource(rsn);
				}
			}
		}

		/// <summary>
		/// Searches from the start index to the end, then wraps to 0 and stops just before the
		/// start index; 0 means no match. Example: 10 targets and a start of 7 check 7, 8, 9, then
		/// 0 to 6.
		/// </summary>
		private ulong FindNextTargetSource(int startSlot, ulong familyRsn)
		{
			var startIndex = this.GetTargetIndexAt(startSlot);
			var count = _matrix.TargetCount;

			var i = startIndex;
			while (i < count)
			{
				var target = _matrix.GetTarget(i);
				if (target != null && target.FamilyRsn == familyRsn)
				{
					return target.Rsn;
				}
				if (i == (_matrix.TargetCount - 1))
				{
					i = 0;
					count = startIndex;
				}
				else
				{
					i++;
				}
			}
			return 0;
		}

		private ulong FindNextFamilySource(int startSlot, ulong familyRsn)
		{
			var startIndex = this.GetSourceIndexAt(startSlot);
			var count = _matrix.SourceCount;

			var i = startIndex;
			while (i < count)
			{
				var source = _matrix.GetSource(i);
				if (source != null && source.FamilyRsn == familyRsn)
				{
					return source.Rsn;
				}
				if (i == (_matrix.SourceCount - 1))
				{
					i = 0;
					count = startIndex;
				}
				else
				{
					i++;
				}
			}
			return 0;
		}

		private void targetFamilyExpandButton_Click(object sender, RoutedEventArgs e)
		{
			_collapsedTargets.Clear();
			this.targetsSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		/// <summary>
		/// Walks display slots while collapsing. Each AddCollapsedTargets makes the next slot map
		/// past the new region, so the loop moves on to the first signal after that family.
		/// </summary>
		private void targetFamilyCollapseButton_Click(object sender, RoutedEventArgs e)
		{
			for (var i = 0; i < _matrix.TargetCount; i++)
			{
				var index = this.GetTargetIndexAt(i);
				int before = 0;
				if (index >= 0 && GetTargetFamilyRsn(index) != 0)
				{
					var count = GetTargetFamilyRegion(index, ref before);
					if (count >= 0)
					{
						AddCollapsedTargets(i - before, count);
					}
				}
			}
			this.targetsSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		private void sourceFamilyExpandButton_Click(object sender, RoutedEventArgs e)
		{
			_collapsedSources.Clear();
			this.sourcesSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		private void sourceFamilyCollapseButton_Click(object sender, RoutedEventArgs e)
		{
			for (var i = 0; i < _matrix.SourceCount; i++)
			{
				var index = this.GetSourceIndexAt(i);
				int before = 0;
				if (index >= 0 && GetSourceFamilyRsn(index) != 0)
				{
					var count = GetSourceFamilyRegion(index, ref before);
					if (count >= 0)
					{
						AddCollapsedSources(i - before, count);
					}
				}
			}
			this.sourcesSurface.Invalidate();
			this.matrixSurface.Invalidate();
		}

		/// <summary>
		/// Inserts the region and shifts every later region back by count − 1, because the family
		/// now takes one slot instead of count slots. Example: with (10, 3) present, adding (2, 5)
		/// turns it into (6, 3).
		/// </summary>
		private void AddCollapsedTargets(int slot, int count)
		{
			var item = new SignalRegion(slot, count);
			_collapsedTargets.Add(item);
			_collapsedTargets.Sort();

			var index = _collapsedTargets.BinarySearch(item);
			index = index + 1;

			while (index < _collapsedTargets.Count)
			{
				_collapsedTargets[index] = _collapsedTargets[index].Previous(item.Count - 1);
				index++;
			}
		}

		private void AddCollapsedSources(int slot, int count)
		{
			var item = new SignalRegion(slot, count);
			_collapsedSources.Add(item);
			_collapsedSources.Sort();

			var index = _collapsedSources.BinarySearch(item);
			index = index + 1;

			while (index < _collapsedSources.Count)
			{
				_collapsedSources[index] = _collapsedSources[index].Previous(item.Count - 1);
				index++;
			}
		}

		private void RemoveCollapsedSources(int slot)
		{
			var item = new SignalRegion(slot, 0);
			var index = _collapsedSources.BinarySearch(item);
			item = _collapsedSources[index];
			_collapsedSources.RemoveAt(index);

			while (index < _collapsedSources.Count)
			{
				_collapsedSources[index] = _collapsedSources[index].Next(item.Count - 1);
				index++;
			}
		}

		/// <summary>
		/// The slot must be a collapsed header, which callers check through a negative index. Later
		/// regions move forward by Count − 1 because the family takes its full width again;
		/// removing (2, 5) turns (6, 3) back into (10, 3).
		/// </summary>
		private void RemoveCollapsedTargets(int slot)
		{
			var item = new SignalRegion(slot, 0);
			var index = _collapsedTargets.BinarySearch(item);
			item = _collapsedTargets[index];
			_collapsedTargets.RemoveAt(index);

			while (index < _collapsedTargets.Count)
			{
				_collapsedTargets[index] = _collapsedTargets[index].Next(item.Count - 1);
				index++;
			}
		}

		/// <summary>
		/// Member count of the collapsed family whose header is at this slot, or 0 when the slot is
		/// not a header.
		/// </summary>
		private int GetCollapsedSources(int slot)
		{
			var index = _collapsedSources.BinarySearch(new SignalRegion(slot, 0));
			return index < 0 ? 0 : _collapsedSources[index].Count;
		}

		private int GetCollapsedTargets(int slot)
		{
			var index = _collapsedTargets.BinarySearch(new SignalRegion(slot, 0));
			return index < 0 ? 0 : _collapsedTargets[index].Count;
		}

		/// <summary>
		/// Sends one lock request for each target gathered at the last right-click.
		/// </summary>
		private void lockMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (_targetsToLock.Any() && _panelContext != null)
			{
				var targetLockMessages = _targetsToLock.Select(target => new { target, rsn = target.Rsn }).Select(a => new TargetLockMessage(a.rsn, "lock") as Remote.Messages.Message);
				_panelContext.RaiseDispatchRemoteMessage(this, targetLockMessages);
			}
		}

		private void unlockMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (_targetsToUnlock.Any() && _panelContext != null)
			{
				var targetLockMessages = _targetsToUnlock.Select(target => new { target, rsn = target.Rsn }).Select(a => new TargetLockMessage(a.rsn, "unlock") as Remote.Messages.Message);
				_panelContext.RaiseDispatchRemoteMessage(this, targetLockMessages);
			}
		}

		private void ResetMasterLockMenuItem(bool lockNeeded, bool unlockNeeded)
		{
			this.lockMenuItem.Visibility = lockNeeded ? Visibility.Visible : Visibility.Collapsed;
			this.unlockMenuItem.Visibility = unlockNeeded ? Visibility.Visible : Visibility.Collapsed;

			// With TargetLockMode 0, a visible lock or unlock item is disabled.
			if (lockNeeded)
				this.lockMenuItem.IsEnabled = this.TargetLockMode != 0;

			if (unlockNeeded)
				this.unlockMenuItem.IsEnabled = this.TargetLockMode != 0;
		}

		/// <summary>
		/// Flips only the field that the click handlers read. The IsReadOnly dependency property
		/// keeps its value, and setting that property again overwrites this field.
		/// </summary>
		private void matrixLockToggleButton_Click(object sender, RoutedEventArgs e)
		{
			_isReadOnly = !_isReadOnly;
		}

		private void labelOptsMenu_Opened(object sender, RoutedEventArgs e)
		{
			var menu = this.labelOptionsButton.TryFindResource("labelOptsMenu") as ContextMenu;

			if (menu != null)
			{
				// Relies on the special-colour item being the last item added by
				// CreateSignalLabelMenuItems.
				var menuItem = menu.Items[menu.Items.Count - 1] as MenuItem;
				if (menuItem != null)
				{
					menuItem.IsChecked = UserSettings.Instance.ViewSpecialLabelColor;
				}
			}
		}

		private void useSpecialColorMenuItem_Click(object sender, RoutedEventArgs e)
		{
			UserSettings.Instance.ViewSpecialLabelColor = !UserSettings.Instance.ViewSpecialLabelColor;
			this.targetsSurface.Invalidate();
			this.sourcesSurface.Invalidate();
		}

		private void signalLabelMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				// Tag holds the boxed label index set in CreateSignalLabelMenuItems.
				UserSettings.Instance.ViewLabelIndex = (int)menuItem.Tag;
				this.CheckSignalLabelMenuItems();
				this.targetsSurface.Invalidate();
				this.sourcesSurface.Invalidate();
			}
		}

		private void HorizontalGridSplitter_MouseEnter(object sender, MouseEventArgs e)
		{
			// The previous override cursor is saved, so leaving the splitter restores it instead
			// of clearing it.
			_lastCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.SizeNS;
		}

		private void VerticalGridSplitter_MouseEnter(object sender, MouseEventArgs e)
		{
			_lastCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.SizeWE;
		}

		private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = _lastCursor;
		}

		#endregion

		#region Privates

		private int GetTargetFamilyRegion(int signalIndex)
		{
			var before = 0;
			return this.GetTargetFamilyRegion(signalIndex, ref before);
		}

		/// <summary>
		/// Counts the run of adjacent signals that share this signal's family. startBefore receives
		/// how many of them come before signalIndex. Example: a family at indices 3 to 6 and
		/// signalIndex 5 give startBefore 2 and a count of 4. Each walk stops at a signal of
		/// another family or where GetTarget returns null.
		/// </summary>
		private int GetTargetFamilyRegion(int signalIndex, ref int startBefore)
		{
			var s = this._matrix.GetTarget(signalIndex);
			var count = 0;

			if (s != null)
			{
				var rsn = s.FamilyRsn;
				var i = signalIndex;
				while (s != null && rsn == s.FamilyRsn)
				{
					i -= 1;
					count++;
					s = this._matrix.GetTarget(i);
				}

				// The backward walk counted the starting signal itself, so one is taken off to get
				// the number of members before it.
				count--;
				i++;

				startBefore = count;

				i = signalIndex;
				s = this._matrix.GetTarget(i);
				while (s != null && rsn == s.FamilyRsn)
				{
					i++;
					count++;
					s = this._matrix.GetTarget(i);
				}
			}
			return count;
		}

		private int GetSourceFamilyRegion(int signalIndex)
		{
			var before = 0;
			return this.GetSourceFamilyRegion(signalIndex, ref before);
		}

		private int GetSourceFamilyRegion(int signalIndex, ref int startBefore)
		{
			var s = this._matrix.GetSource(signalIndex);
			var count = 0;

			if (s != null)
			{
				var rsn = s.FamilyRsn;
				var i = signalIndex;
				while (s != null && rsn == s.FamilyRsn)
				{
					i -= 1;
					count++;
					s = this._matrix.GetSource(i);
				}

				count--;
				i++;

				startBefore = count;

				i = signalIndex;
				s = this._matrix.GetSource(i);
				while (s != null && rsn == s.FamilyRsn)
				{
					i++;
					count++;
					s = this._matrix.GetSource(i);
				}
			}
			return count;
		}

		private ulong GetSourceFamilyRsn(int source)
		{
			Signal s = this._matrix.GetSource(source);
			if (s != null)
			{
				return s.FamilyRsn;
			}
			return 0;
		}

		private ulong GetTargetFamilyRsn(int target)
		{
			Signal t = this._matrix.GetTarget(target);
			if (t != null)
			{
				return t.FamilyRsn;
			}
			return 0;
		}

		/// <summary>
		/// Counts targets up to the first null entry; the matrix paint draws no column at or beyond
		/// that point.
		/// </summary>
		private int GetTargetsCount()
		{
			var n = 0;
			for (var i = 0; i < _matrix.TargetCount; i++)
			{
				if (_matrix.GetTarget(i) == null)
				{
					break;
				}
				n++;
			}
			return n;
		}

		private int GetSourcesCount()
		{
			var n = 0;
			for (var i = 0; i < _matrix.SourceCount; i++)
			{
				if (_matrix.GetSource(i) == null)
				{
					break;
				}
				n++;
			}
			return n;
		}

		private int GetSourceIndexAt(int slot)
		{
			int n = slot;

			var cindex = _collapsedSources.BinarySearch(new SignalRegion(slot, 0));

			var found = false;

			if (cindex < 0)
			{
				cindex = ~cindex - 1;
			}
			else
			{
				found = true;
			}

			for (var i = 0; i <= cindex; i++)
			{
				n = n + (_collapsedSources[i].Count - 1);
			}
			return found == true ? -(n + 1) : n;
		}

		/// <summary>
		/// Converts a display slot to a signal index by adding Count − 1 for each collapsed region
		/// that starts at or before the slot. Example: with region (3, 4), slot 4 maps to index 7,
		/// and the header slot 3 maps to −7.
		/// </summary>
		private int GetTargetIndexAt(int slot)
		{
			int n = slot;

			var cindex = _collapsedTargets.BinarySearch(new SignalRegion(slot, 0));

			var found = false;

			if (cindex < 0)
			{
				// The slot is not a header. ~cindex is the insertion point, so subtracting one
				// selects the last region starting before the slot, or −1 when there is none.
				cindex = ~cindex - 1;
			}
			else
			{
				found = true;
			}

			for (var i = 0; i <= cindex; i++)
			{
				n = n + (_collapsedTargets[i].Count - 1);
			}
			// Header slots return −(n + 1), where n is the family's last member index, so the
			// result stays negative even when n is 0.
			return found == true ? -(n + 1) : n;
		}

		/// <summary>
		/// 0.0625 is 1 / XpointSize. The horizontal offset is added twice: once here and once in the
		/// multiplication, as GetSourceSlotFromY does with the vertical one.
		/// </summary>
		private int GetTargetSlotFromX(double x)
		{
			var ret = targetsSurface.WorldToViewX((int)x);
			ret += targetsSurface.HorizontalOffset;
			return (int)(0.0625 * (ret + targetsSurface.HorizontalOffset));
		}

		private int GetSourceSlotFromY(double y)
		{
			var ret = sourcesSurface.WorldToViewY((int)y);
			ret += sourcesSurface.VerticalOffset;
			return (int)(0.0625 * (ret + sourcesSurface.VerticalOffset));
		}

		/// <summary>
		/// Handle of the hosting Win32 window, used as the owner of the WinForms dialogs.
		/// </summary>
		private IntPtr GetWindowHandle()
		{
			var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			return hwndSource.Handle;
		}

		private Rect GetMatrixCanvasRect()
		{
			return new Rect(0, 0, this.matrixSurface.VerticalOffset, this.matrixSurface.HorizontalOffset);
		}

		private IntegerSize GetMatrixDimensions()
		{
			if (_matrix != null)
				return new IntegerSize(_matrix.TargetCount, _matrix.SourceCount);

			return IntegerSize.Zero;
		}

		private IntegerSize GetMatrixPixelSize()
		{
			if (_matrix != null)
				return new IntegerSize(_matrix.TargetCount * XpointSize, _matrix.SourceCount * XpointSize);

			return IntegerSize.Zero;
		}

		/// <summary>
		/// Label index 0 always shows the signal name. Any other index shows that label when
		/// IsVisible accepts it, and the name otherwise.
		/// </summary>
		private string GetSignalLabel(Signal signal)
		{
			var labelIndex = UserSettings.Instance.ViewLabelIndex;

			if (labelIndex == 0)
				return signal.Name;

			var label = signal.GetLabel(labelIndex);
			return label.IsVisible() ? label : signal.Name;
		}

		/// <summary>
		/// A new font is created for each paint and disposed by that paint's using block.
		/// </summary>
		private Drw2D.Font CreateSignalFont()
		{
			return new Drw2D.Font("Arial", 8.0f, Drw2D.FontStyle.Regular);
		}

		private HashSet<ulong> FindBlindSources()
		{
			HashSet<ulong> blindSources = new HashSet<ulong>();
			for (var i = 0; i < _matrix.SourceCount; i++)
			{
				var signal = _matrix.GetSource(GetSourceIndexAt(i));
				if (signal != null)
				{
					if (signal.IsBlindSource)
					{
						blindSources.Add(signal.Rsn);
					}
				}
			}
			return blindSources;
		}

		/// <summary>
		/// A pair can connect when the target has a non-zero layer equal to the source's layer or
		/// to one of its layers, or when one of the target's tieline links equals the source's
		/// layer. The short-circuit || evaluates the tieline test only when the layer test fails,
		/// so isTielineLink is true only for pairs joined by a tieline alone.
		/// </summary>
		private bool IsConnectable(Signal targetSignal, Signal sourceSignal, out bool isTielineLink)
		{
			isTielineLink = false;
			if ((targetSignal.TargetLayer != 0 &&
				 (targetSignal.TargetLayer == sourceSignal.SourceLayer || sourceSignal.SourceLayers.Contains(targetSignal.TargetLayer))) ||
				(isTielineLink = targetSignal.TielineLinks.Any(
					linkRsn => linkRsn == sourceSignal.SourceLayer)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Consecutive points repeat, so each edge appears as a pair of points. For a 14 × 14
		/// rectangle at the origin, the vertices are (0, 7), (7, 14), (14, 7) and (7, 0).
		/// </summary>
		private Drw2D.Point[] GetRombusPolygon(Drw2D.Rectangle rect)
		{
			return new Drw2D.Point[]
			{
				// Left to center
				new Drw2D.Point(rect.Left,rect.Top+rect.Height/2), new Drw2D.Point(rect.Left+rect.Width/2,rect.Bottom),
				// Center to right
				new Drw2D.Point(rect.Left+rect.Width/2,rect.Bottom), new Drw2D.Point(rect.Right,rect.Top+rect.Height/2),
				// Right to center
				new Drw2D.Point(rect.Right,rect.Top+rect.Height/2), new Drw2D.Point(rect.Left+rect.Width/2,rect.Top),
				// Center to left
				new Drw2D.Point(rect.Left+rect.Width/2,rect.Top), new Drw2D.Point(rect.Left,rect.Top+rect.Height/2)
			};
		}

		/// <summary>
		/// Each label entry is registered in _signalLabelMenuItems by its index. Dictionary.Add
		/// throws on a repeated index, so the categories need distinct indices and this runs once
		/// per control.
		/// </summary>
		private void CreateSignalLabelMenuItems(ContextMenu menu)
		{
			Action<int, string> addMenuItem = (labelIndex, labelText) =>
			{
				var menuItem = new MenuItem()
				{
					Header = string.Format("{0} - {1}", labelIndex, labelText),
					Tag = labelIndex
				};
				menuItem.Click += this.signalLabelMenuItem_Click;
				menu.Items.Add(menuItem);

				_signalLabelMenuItems.Add(labelIndex, menuItem);
			};

			var labelCategories = Kernel.Instance.Labels;

			if (labelCategories.Any())
			{
				foreach (var labelCategory in labelCategories)
				{
					addMenuItem(labelCategory.LabelIndex, labelCategory.Text);
				}
			}
			else
			{
				// Fallback categories used when the kernel supplies no labels; index 0 selects the
				// signal's Name in GetSignalLabel.
				var predefinedLabelCategories = new Dictionary<int, string>();
				predefinedLabelCategories.Add(0, "Identifier");
				predefinedLabelCategories.Add(1, "Primary");
				predefinedLabelCategories.Add(2, "Secondary");
				predefinedLabelCategories.Add(3, "Vision mixer");
				predefinedLabelCategories.Add(5, "Protocol");
				predefinedLabelCategories.Add(8, "Extern");

				foreach (var labelCategory in predefinedLabelCategories)
				{
					addMenuItem(labelCategory.Key, labelCategory.Value);
				}
			}

			menu.Items.Add(new Separator());

			var useSpecialColorForLabelsMenuItem = new MenuItem()
			{
				Header = "Use special color for labels"
			};
			useSpecialColorForLabelsMenuItem.Click += this.useSpecialColorMenuItem_Click;
			menu.Items.Add(useSpecialColorForLabelsMenuItem);
		}

		private void CheckSignalLabelMenuItems()
		{
			foreach (var labelIndex in _signalLabelMenuItems.Keys)
			{
				_signalLabelMenuItems[labelIndex].IsChecked = (labelIndex == UserSettings.Instance.ViewLabelIndex);
			}
		}

		#endregion

		/// <summary>
		/// A collapsed family: Start is its display slot and Count its number of member signals.
		/// Equality, hashing and ordering use Start only, so a probe SignalRegion(slot, 0) finds a
		/// region by slot in BinarySearch.
		/// </summary>
		private struct SignalRegion : IComparable<SignalRegion>
		{
			public readonly int Start;
			public readonly int Count;

			public SignalRegion(int start, int count)
			{
				this.Start = start;
				this.Count = count;
			}

			/// <summary>
			/// Returns a shifted copy; the fields are readonly, so list entries are replaced rather
			/// than changed in place.
			/// </summary>
			public SignalRegion Previous(int slots)
			{
				return new SignalRegion(this.Start - slots, this.Count);
			}

			public SignalRegion Next(int slots)
			{
				return new SignalRegion(this.Start + slots, this.Count);
			}

			public override bool Equals(object obj)
			{
				if (obj is SignalRegion)
				{
					return ((SignalRegion)obj).Start == this.Start;
				}
				return false;
			}

			public override int GetHashCode()
			{
				return this.Start;
			}

			public override string ToString()
			{
				return string.Format("SignalRegion: {0}, {1}", this.Start, this.Count);
			}

			#region IComparable<SignalRegion> Members

			public int CompareTo(SignalRegion other)
			{
				return this.Start - other.Start;
			}

			#endregion
		}

		#region Nested types

		/// <summary>
		/// Pairs a Graphics with the Bitmap it draws on, so one using block releases both, Graphics
		/// first. The fields are set to null, so a second Dispose does nothing.
		/// </summary>
		private class GraphicsContext : IDisposable
		{
			private Drw2D.Bitmap _gdiBitmap;

			public GraphicsContext(Drw2D.Graphics graphics, Drw2D.Bitmap gdiBitmap)
			{
				this.Graphics = graphics;
				_gdiBitmap = gdiBitmap;
			}

			public Drw2D.Graphics Graphics { get; private set; }

			#region IDisposable Members

			public void Dispose()
			{
				if (this.Graphics != null)
				{
					this.Graphics.Dispose();
					this.Graphics = null;
				}
				if (_gdiBitmap != null)
				{
					// The underlying render bitmap IS the buffer we access directly.
					_gdiBitmap.Dispose();
					_gdiBitmap = null;
				}
			}

			#endregion
		}

		#endregion
	}
}
