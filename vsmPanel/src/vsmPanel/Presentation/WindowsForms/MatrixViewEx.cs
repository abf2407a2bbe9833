using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Remote;
using vsmPanel.Remote.Messages;
using vsmPanel.Core;
using vsmPanel.Base;
using vsmPanel.Services;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Forms;
using vsmPanel.Lib.Controls.Forms.Drawing;
using vsmPanel.Presentation.WindowsForms.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.State;
using View = vsmPanel.Data.View;
using Message = vsmPanel.Remote.Messages.Message;

namespace vsmPanel.Presentation.WindowsForms
{
    public class MatrixViewEx : UserControl
    {
        /// <summary>
        /// Layout values from the designer are scaled by the WPF main window's device DPI factor.
        /// This fails if no WPF application or main window exists yet.
        /// </summary>
        public MatrixViewEx(MatrixViewExWrapper wrapper)
        {
            ViewLabelIndex = UserSettings.Instance.ViewLabelIndex;

            _reloadHeaders = true;

            // A null wrapper is rejected because Wrapper.Rsn is the key for saved splitter
            // positions.
            if (wrapper == null) throw new NullReferenceException("wrapper");

            Wrapper = wrapper;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            var transform = System.Windows.PresentationSource
                .FromVisual(System.Windows.Application.Current.MainWindow)
                .CompositionTarget.TransformToDevice;
            var dpiScale = transform.M11;

            SIZE_Xpoint = (int) Math.Round(SIZE_Xpoint * dpiScale);

            //
            // Scaling values
            //
            scrollX.SmallChange = SIZE_Xpoint;
            scrollX.LargeChange = SIZE_Xpoint * 10;
            scrollY.SmallChange = SIZE_Xpoint;
            scrollY.LargeChange = SIZE_Xpoint * 10;

            //
            // HACK to set the sizes correctly on startup
            //

            FamilyRectHeight = (int) Math.Round(FamilyRectHeight * dpiScale);

            splitContainer1.SplitterDistance = (int) Math.Round(splitContainer1.SplitterDistance * dpiScale);
            splitContainer2.SplitterDistance = (int) Math.Round(splitContainer2.SplitterDistance * dpiScale);

            TransformControl(buttonOptions, dpiScale);

            // The collapse button's widening is passed on to the neighbouring expand button so the
            // two stay next to each other after scaling.
            var collapseSourcesWidth = buttonCollapseSources.Width;
            var collapseSourcesOffset = TransformControl(buttonCollapseSources, dpiScale);

            // The find buttons move by the same amount as the scaled expand and collapse buttons,
            // so they keep their layout relative to those buttons.
            TransformControl(buttonExpandSources, dpiScale, new Point(buttonCollapseSources.Width - collapseSourcesWidth, 0));

            var expandTargetsHeight = buttonExpandTargets.Height;
            var expandTargetsOffset = TransformControl(buttonExpandTargets, dpiScale);

            TransformControl(buttonCollapseTargets, dpiScale, new Point(0, buttonExpandTargets.Height - expandTargetsHeight));

            TransformControl(touchButtonMatrixLock, dpiScale);

            TransformControl(buttonFindTarget, dpiScale, expandTargetsOffset);
            TransformControl(buttonFindSource, dpiScale, collapseSourcesOffset);


            CreateSignalLabelToolStripMenuItems();
            CheckSignalLabelToolStripMenuItems();

            MouseWheel += MatrixViewEx_MouseWheel;

            Kernel.Instance.Signals.EntriesUpdate += Signals_EntriesUpdate;
            panelTargets.MouseUp += PanelTargets_MouseUp;
            panelSources.MouseUp += PanelSources_MouseUp;
        }

        /// <summary>
        /// Scales a control's size and moves right- or bottom-anchored controls so their far edge
        /// stays put. It returns the total shift applied. Example: at scale 1.5, a width of 22
        /// becomes 33, so a right-anchored control moves 11 pixels left.
        /// </summary>
        private static Point TransformControl(Control control, double scale, Point additionalOffset = default(Point))
        {
            var oldWidth = control.Width;
            var newWidth = (int) Math.Round(control.Width * scale);
            var widthDiff = newWidth - oldWidth;

            control.Width = newWidth;

            var oldHeight = control.Height;
            var newHeight = (int) Math.Round(control.Height * scale);
            var heightDiff = newHeight - oldHeight;

            control.Height = newHeight;

            var pos = control.Location;
            pos.X += additionalOffset.X;
            if ((control.Anchor & AnchorStyles.Right) != 0) pos.X -= widthDiff;
            pos.Y += additionalOffset.Y;
            if ((control.Anchor & AnchorStyles.Bottom) != 0) pos.Y -= heightDiff;

            var offset = new Point(pos.X - control.Location.X, pos.Y - control.Location.Y);

            control.Location = pos;

            return offset;
        }

        private void PanelSources_MouseUp(object sender, MouseEventArgs e)
        {
            m_bFindSource = true;
        }

        private void PanelTargets_MouseUp(object sender, MouseEventArgs e)
        {
            m_bFindSource = false;
        }

        private void MatrixViewEx_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                // Ctrl plus the wheel scrolls horizontally. The plain wheel scrolls vertically by
                // one slot per notch, whatever the size of the delta.
                if (ModifierKeys == Keys.Control)
                {
                    if (e.Delta < 0)
                    {
                        if (scrollX.Value < scrollX.Maximum)
                            scrollX.Value += scrollX.SmallChange;
                    }
                    else if (e.Delta > 0)
                    {
                        if (scrollX.Value > 0)
                            scrollX.Value -= scrollX.SmallChange;
                    }
                    panelTargets.Invalidate(false);
                }
                else
                {
                    if (e.Delta < 0)
                    {
                        if (scrollY.Value < scrollY.Maximum)
                            scrollY.Value += scrollY.SmallChange;
                    }
                    else if (e.Delta > 0)
                    {
                        if (scrollY.Value > 0)
                            scrollY.Value -= scrollY.SmallChange;
                    }
                    panelSources.Invalidate(false);
                }
                panelMatrix.Invalidate(false);
            }
            catch (Exception ex)
            {
                Log.Write("Errors occurred: {0}", ex.Message);
            }
        }

        public MatrixViewExWrapper Wrapper { get; private set; }

        /// <summary>
        /// Swapping the view moves the Refresh subscription over, clears the selection, and resizes
        /// the scroll range so one scroll unit equals one pixel of the matrix.
        /// </summary>
        public View Matrix
        {
            get { return m_oView; }
            set
            {
                if (m_oView != null)
                {
                    m_oView.Refresh -= View_Refresh;
                }

                m_oView = value;

                m_nSelectedSourceSlot = -1;
                m_aSelectedTargetSlots.Clear();

                Size szMatrix = GetMatrixSize();
                scrollX.Maximum = szMatrix.Width;
                scrollY.Maximum = szMatrix.Height;

                if (m_oView != null)
                {
                    m_oView.Refresh += View_Refresh;
                    // The drawn-names cache is sized by target count, so changing the view resets
                    // it.
                    m_aDrawnSourceNames = new bool[m_oView.TargetCount];
                }

                Invalidate(true);
            }
        }

        /// <summary>
        /// A read-only start hides the lock button, leaving the user no way to unlock the matrix.
        /// </summary>
        public bool InitialReadOnly
        {
            get { return m_bInitialReadOnly; }
            set
            {
                m_bInitialReadOnly = value;
                touchButtonMatrixLock.Visible = !value;
                if (value)
                {
                    m_bReadOnly = true;
                }
            }
        }

        public int ConfirmationMode { get; set; }

        public int TargetLockMode { get; set; }

        /// <summary>
        /// The Lock, Unlock and separator items must stay at indexes 0 to 2 and "Jump to..." at
        /// index 3. ResetMasterLockMenuitem and Signals_EntriesUpdate look them up by position.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Focus();

            ToolStripItem itemLock = new ToolStripMenuItem("Lock");
            itemLock.Click += LockMenuItem_Click;
            contextMenuStripFamilies.Items.Insert(0, itemLock);

            ToolStripItem itemUnlock = new ToolStripMenuItem("Unlock");
            itemUnlock.Click += UnlockMenuItem_Click;
            contextMenuStripFamilies.Items.Insert(1, itemUnlock);

            contextMenuStripFamilies.Items.Insert(2, new ToolStripSeparator());

            ToolStripMenuItem itemJumpTo = new ToolStripMenuItem("Jump to...");
            PopulateFamilyDropDownItems(itemJumpTo);
            contextMenuStripFamilies.Items.Add(itemJumpTo);

            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(Wrapper);
        }

        /// <summary>
        /// Unsubscribes from the process-wide signal holder so it no longer holds this control
        /// alive or calls it after the handle is gone.
        /// </summary>
        protected override void DestroyHandle()
        {
            base.DestroyHandle();

            Kernel.Instance.Signals.EntriesUpdate -= Signals_EntriesUpdate;
        }

        private void ResetMasterLockMenuitem(bool lockNeeded, bool unlockNeeded)
        {
            var itemLock = contextMenuStripFamilies.Items[0];
            var itemUnlock = contextMenuStripFamilies.Items[1];
            var itemSeparator = contextMenuStripFamilies.Items[2];

            itemLock.Visible = lockNeeded;
            itemUnlock.Visible = unlockNeeded;
            itemSeparator.Visible = lockNeeded || unlockNeeded;

            // Lock and unlock stay visible but disabled while TargetLockMode is 0.
            if (lockNeeded) itemLock.Enabled = TargetLockMode != 0;
            if (unlockNeeded) itemUnlock.Enabled = TargetLockMode != 0;
        }

        /// <summary>
        /// F3 repeats the last search in whichever header panel was last clicked. Ctrl+F starts a
        /// new search there, and Ctrl+S and Ctrl+T always start a new source or target search.
        /// Returning true keeps the keys from reaching child controls.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.F3:
                    if (m_bFindSource)
                    {
                        FindNextSource();
                    }
                    else
                    {
                        FindNextTarget();
                    }
                    break;

                case Keys.Control | Keys.F:
                    if (m_bFindSource)
                    {
                        m_nFoundSource = -1;
                        FindNextSource();
                    }
                    else
                    {
                        m_nFoundTarget = -1;
                        FindNextTarget();
                    }
                    break;

                case Keys.Control | Keys.S:
                    m_nFoundSource = -1;
                    FindNextSource();
                    break;

                case Keys.Control | Keys.T:
                    m_nFoundTarget = -1;
                    FindNextTarget();
                    break;

                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }

            return true;
        }

        /// <summary>
        /// Splitter positions are restored on the first paint instead of in the constructor, after
        /// the layout has its final size. They are stored per wrapper Rsn.
        /// </summary>
        private void LoadHeaders()
        {
            Tuple<int, int> distances;
            if (_distances.TryGetValue(this.Wrapper.Rsn, out distances))
            {
                splitContainer1.SplitterDistance = distances.Item2;
                splitContainer2.SplitterDistance = distances.Item1;
            }

            _reloadHeaders = false;
        }

        /// <summary>
        /// Label index 0 means the signal's name. Other indexes fall back to the name when that
        /// label is not visible.
        /// </summary>
        private string GetSignalLabel(Signal oSignal)
        {
            int nIndex = ViewLabelIndex;
            if (nIndex == 0)
            {
                return oSignal.Name;
            }

            var retval = oSignal.GetLabel(nIndex);
            return retval.IsVisible() ? retval : oSignal.Name;
        }

        private bool IsTargetSlotSelected(int nTargetSlot)
        {
            return m_aSelectedTargetSlots.Contains(nTargetSlot);
        }

        private bool IsSourceSlotSelected(int nSourceSlot)
        {
            return m_nSelectedSourceSlot == nSourceSlot;
        }

        private void SingleSelectTargetSlot(int nTargetSlot)
        {
            m_aSelectedTargetSlots.Clear();
            m_aSelectedTargetSlots.Add(nTargetSlot);
        }

        private void SingleSelectSourceSlot(int nSourceSlot)
        {
            m_nSelectedSourceSlot = nSourceSlot;
        }

        private HashSet<ulong> FindBlindSources()
        {
            var result = new HashSet<ulong>();

            for (int index = 0; index < m_oView.SourceCount; index++)
            {
                var signal = m_oView.GetSource(GetSourceAt(index));
                if (signal != null && signal.IsBlindSource)
                {
                    result.Add(signal.Rsn);
                }
            }

            return result;
        }

        #region Event handling

        /// <summary>
        /// Paints the rotated target headers with the family strip above them. Targets in the same
        /// family as the previous column start below the strip so the strip reads as one continuous
        /// bar.
        /// </summary>
        private void panelTargets_Paint(object sender, PaintEventArgs e)
        {
            if (_reloadHeaders) LoadHeaders();

            Graphics g = e.Graphics;
            int x = 0, nTarget, nSlot;
            Rectangle rcClip = e.ClipRectangle;
            Size szBounds = panelTargets.ClientSize;
            Font font = Fonts.All[0];
            ulong uLastFamily = 0;

            if (m_oView == null) return;

            Point ptScroll = GetScrollPosition();

            rcClip.Offset(-ptScroll.X, 0);

            GraphicsContainer graphicsState = g.BeginContainer();
            g.TranslateTransform(ptScroll.X, 0);
            g.SetClip(rcClip);

            var accBrush = new SolidBrush(Color.FromArgb(252, 216, 216));
            Brush virtualBrush = new SolidBrush(Color.FromArgb(252, 252, 216));
            Brush selectBrush = new SolidBrush(SystemColors.Highlight);
            Brush selectTextBrush = new SolidBrush(SystemColors.HighlightText);
            Brush invertedSelectBrush = new SolidBrush(
                UiTools.ArgbToColor(UiTools.ColorToArgb(SystemColors.Highlight).Invert()));
            Brush invertedSelectTextBrush = new SolidBrush(
                UiTools.ArgbToColor(UiTools.ColorToArgb(SystemColors.HighlightText).Invert()));

            Brush backBrush = accBrush;

            StringFormat sf = new StringFormat(StringFormat.GenericDefault);
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.NoWrap;

            StringFormat sr = new StringFormat(StringFormat.GenericDefault);
            sr.Alignment = StringAlignment.Center;
            sr.LineAlignment = StringAlignment.Center;

            Image image = Images.MatrixLocked_Tilted;
            Image imageChecked = Images.MatrixXpoint_TielineUsed;
            Image imageCheckedInverted = Images.MatrixXpoint_TielineUsed_Inverted;
            Image imageLockedInverted = Images.MatrixLocked_Tilted_Inverted;

            for (nSlot = 0; nSlot < m_oView.TargetCount; nSlot++)
            {
                Brush backgroundBrush = null;
                Brush foregroundBrush = Brushes.Black;

                Rectangle rc = new Rectangle(x, 0, SIZE_Xpoint, szBounds.Height);

                bool isFamilyRect = false;

                Signal oSignal = null;

                nTarget = GetTargetAt(nSlot);

                if (x >= rcClip.Left && x <= rcClip.Right)
                {
                    if (uLastFamily != 0 && GetTargetFamily(nTarget) == uLastFamily)
                    {
                        rc.Y += FamilyRectHeight;
                        rc.Height -= FamilyRectHeight;
                    }
                    ControlPaint.DrawBorder3D(g, rc, Border3DStyle.Etched, Border3DSide.Left);
                }

                String strHeaderText = string.Empty;

                if (nTarget < 0)
                {
                    // A collapsed family header uses the first member of the family to take its
                    // name and colours.
                    oSignal = m_oView.GetTarget(-nTarget - 1);
                    isFamilyRect = true;
                }
                else
                {
                    oSignal = m_oView.GetTarget(nTarget);
                    if (oSignal != null)
                    {
                        strHeaderText = GetSignalLabel(oSignal);

                        if (ViewLabelIndex != 0 && UserSettings.Instance.ViewSpecialLabelColor)
                        {
                            foregroundBrush = Brushes.Teal;
                        }
                    }
                }

                if (rc.IntersectsWith(rcClip))
                {
                    // The rectangle is given in rotated coordinates. After the 270 degree
                    // rotation, (-height, x) maps back to column x counted from the panel bottom.
                    Rectangle rcHeader = new Rectangle(
                        -szBounds.Height,
                        x + 1,
                        rc.Height,
                        SIZE_Xpoint);

                    GraphicsContainer gs = g.BeginContainer();
                    g.RotateTransform(270);

                    Brush customBackBrush = null, customFgBrush = null;
                    Image customCheckImage = imageChecked;
                    Image customUncheckImage = image;

                    if (oSignal != null && isFamilyRect && oSignal.HasFamily)
                    {
                        SignalFamily signalFamily = oSignal.Family;

                        strHeaderText = "+ " + signalFamily.Name;

                        customBackBrush = new SolidBrush(signalFamily.BackgroundColor.ToDrawingColor());
                        customFgBrush = new SolidBrush(Color.Black);

                        backgroundBrush = customBackBrush;
                        foregroundBrush = customFgBrush;
                    }

                    if (IsTargetSlotSelected(nSlot))
                    {
                        if (m_ptHilightedXpoint.X == nSlot)
                        {
                            backgroundBrush = invertedSelectBrush;
                            foregroundBrush = invertedSelectTextBrush;
                            customCheckImage = imageCheckedInverted;
                            customUncheckImage = imageLockedInverted;
                        }
                        else
                        {
                            backgroundBrush = selectBrush;
                            foregroundBrush = selectTextBrush;
                        }
                    }
                    else
                    {
                        if (m_ptHilightedXpoint.X == nSlot)
                        {
                            if (oSignal != null && oSignal.IsTieline)
                            {
                                foregroundBrush = Brushes.Chartreuse;
                                backgroundBrush = Brushes.Black;
                            }
                            else
                            {
                                foregroundBrush = Brushes.White;
                                backgroundBrush = Brushes.Black;
                            }
                            customCheckImage = imageCheckedInverted;
                            customUncheckImage = imageLockedInverted;
                        }
                        else
                        {
                            if (oSignal != null)
                            {
                                if (oSignal.IsLockedTarget)
                                {
                                    backgroundBrush = backBrush;
                                }
                                if (oSignal.IsVirtual)
                                {
                                    backgroundBrush = virtualBrush;
                                }
                                if (oSignal.IsTieline)
                                {
                                    foregroundBrush = Brushes.Purple;
                                }
                            }
                        }
                    }

                    if (backgroundBrush != null)
                    {
                        g.FillRectangle(backgroundBrush, rcHeader);
                    }

                    if (oSignal != null)
                    {
                        if (oSignal.IsLockedTarget)
                        {
                            Rectangle rcIcon = rcHeader;
                            rcIcon.Width = rcIcon.Height;

                            g.DrawImage(customUncheckImage, rcIcon);

                            rcHeader.Offset(rcIcon.Width, 0);
                            rcHeader.Width -= rcIcon.Width;
                        }

                        // This scans all signals on every visible tieline header to find out
                        // whether something uses the tieline physically.
                        if (oSignal.IsTieline && Kernel.Instance.Signals.Any(s => s.SourcePhysical == oSignal.Rsn))
                        {
                            Rectangle rcIcon = rcHeader;
                            rcIcon.Width = rcIcon.Height;

                            rcHeader.Offset(rcIcon.Width, 0);
                            rcHeader.Width -= rcIcon.Width;
                            g.DrawImage(customCheckImage, rcIcon);
                        }
                    }

                    g.DrawString(strHeaderText, m_fntSignals, foregroundBrush, rcHeader, sf);

                    g.EndContainer(gs);

                    if (customBackBrush != null)
                    {
                        customBackBrush.Dispose();
                        customFgBrush.Dispose();
                    }
                }

                // The family strip is drawn only at the first member of each family run. Its width
                // covers the whole run, found through GetFamilyRegion_Target.
                if (null != oSignal
                    && oSignal.HasFamily
                    && oSignal.FamilyRsn != uLastFamily
                    && !isFamilyRect)
                {
                    SignalFamily family = oSignal.Family;
                    string strFamilyName = family.Name;
                    Rectangle rcFamily = new Rectangle(x + 1, -1, 0, FamilyRectHeight);
                    Size textSize = Size.Ceiling(g.MeasureString(strFamilyName, font));

                    rcFamily.Width = GetFamilyRegion_Target(nTarget) * SIZE_Xpoint - 2;

                    if (rcFamily.IntersectsWith(rcClip))
                    {
                        // The full name is tried first, then the nick. Text is left out when even
                        // the nick does not fit.
                        if (textSize.Width >= rcFamily.Width)
                        {
                            strFamilyName = family.Nick;
                            textSize = Size.Ceiling(g.MeasureString(strFamilyName, font));

                            if (textSize.Width >= rcFamily.Width) strFamilyName = null;
                        }

                        using (SolidBrush brushBack = new SolidBrush(family.BackgroundColor.ToDrawingColor()))
                        using (SolidBrush brushFore = new SolidBrush(family.ForegroundColor.ToDrawingColor()))
                        {
                            g.FillRectangle(backgroundBrush = brushBack, rcFamily);
                            if (strFamilyName != null)
                            {
                                g.DrawString(strFamilyName, font, foregroundBrush = brushFore, rcFamily, sr);
                            }
                            g.DrawRectangle(Pens.Black, rcFamily);
                        }
                    }
                }
                // A null signal resets the run tracking, so a later column of the same family
                // starts a new strip.
                uLastFamily = oSignal != null ? oSignal.FamilyRsn : 0;

                x += SIZE_Xpoint;
            }

            g.EndContainer(graphicsState);

            sr.Dispose();

            selectBrush.Dispose();
            selectTextBrush.Dispose();
            invertedSelectBrush.Dispose();
            invertedSelectTextBrush.Dispose();
        }

        /// <summary>
        /// Paints source rows to the right of a vertical family strip. It mirrors the target header
        /// paint with the axes swapped.
        /// </summary>
        private void panelSources_Paint(object sender, PaintEventArgs e)
        {
            if (_reloadHeaders) LoadHeaders();

            Graphics g = e.Graphics;
            int y = 0, nSource, nSlot;
            Rectangle rcClip = e.ClipRectangle;
            Size szBounds = panelSources.ClientSize;

            if (m_oView == null) return;

            ulong uLastFamily = 0;

            Point ptScroll = GetScrollPosition();

            rcClip.Offset(0, -ptScroll.Y);

            GraphicsContainer graphicsState = g.BeginContainer();
            g.TranslateTransform(0, ptScroll.Y);
            g.SetClip(rcClip);

            var accBrush = new SolidBrush(Color.DarkViolet);
            Brush selectBrush = new SolidBrush(SystemColors.Highlight);
            Brush selectTextBrush = new SolidBrush(SystemColors.HighlightText);
            Brush invertedSelectBrush = new SolidBrush(
                   UiTools.ArgbToColor(UiTools.ColorToArgb(SystemColors.Highlight).Invert()));
            Brush invertedSelectTextBrush = new SolidBrush(
                UiTools.ArgbToColor(UiTools.ColorToArgb(SystemColors.HighlightText).Invert()));

            Font font = Fonts.All[0];

            StringFormat sf = new StringFormat(StringFormat.GenericDefault);
            sf.Alignment = StringAlignment.Far;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.NoWrap;

            StringFormat sr = new StringFormat(StringFormat.GenericDefault);
            sr.Alignment = StringAlignment.Center;
            sr.LineAlignment = StringAlignment.Center;
            sr.FormatFlags |= StringFormatFlags.NoWrap;

            for (nSlot = 0; nSlot < m_oView.SourceCount; nSlot++)
            {
                Rectangle rc = new Rectangle(0, y, szBounds.Width, SIZE_Xpoint);
                Brush foregroundBrush = Brushes.Black;
                Brush backgroundBrush = null;
                bool isFamilyRect = false;
                String strHeaderText = string.Empty;
                Signal oSignal = null;


                nSource = GetSourceAt(nSlot);

                if (y >= rcClip.Top && y <= rcClip.Bottom)
                {
                    if (uLastFamily != 0 && GetSourceFamily(nSource) == uLastFamily)
                    {
                        rc.X += FamilyRectHeight;
                        rc.Width -= FamilyRectHeight;
                    }
                    ControlPaint.DrawBorder3D(g, rc, Border3DStyle.Etched, Border3DSide.Top);
                }

                if (nSource < 0)
                {
                    oSignal = m_oView.GetSource(-nSource - 1);
                    isFamilyRect = true;
                }
                else
                {
                    oSignal = m_oView.GetSource(nSource);
                    if (oSignal != null)
                    {
                        strHeaderText = GetSignalLabel(oSignal);

                        if (ViewLabelIndex != 0 && UserSettings.Instance.ViewSpecialLabelColor)
                        {
                            foregroundBrush = Brushes.Teal;
                        }
                    }
                }

                if (rc.IntersectsWith(rcClip))
                {
                    Brush customBackBrush = null;
                    Brush customFgBrush = null;

                    if (oSignal != null && isFamilyRect && oSignal.HasFamily)
                    {
                        SignalFamily signalFamily = oSignal.Family;

                        strHeaderText = "+ " + signalFamily.Name;

                        customBackBrush = new SolidBrush(signalFamily.BackgroundColor.ToDrawingColor());
                        customFgBrush = new SolidBrush(signalFamily.ForegroundColor.ToDrawingColor());

                        backgroundBrush = customBackBrush;
                        foregroundBrush = customFgBrush;
                    }

                    if (IsSourceSlotSelected(nSlot))
                    {
                        if (m_ptHilightedXpoint.Y == nSlot)
                        {
                            backgroundBrush = invertedSelectBrush;
                            foregroundBrush = invertedSelectTextBrush;
                        }
                        else
                        {
                            backgroundBrush = selectBrush;
                            foregroundBrush = selectTextBrush;
                        }
                    }
                    else
                    {
                        if (m_ptHilightedXpoint.Y == nSlot)
                        {
                            if (oSignal != null && oSignal.IsTieline)
                            {
                                foregroundBrush = Brushes.Chartreuse;
                                backgroundBrush = Brushes.Black;
                            }
                            else
                            {
                                foregroundBrush = Brushes.White;
                                backgroundBrush = Brushes.Black;
                            }
                        }
                        else if (oSignal != null && oSignal.IsTieline)
                        {
                            foregroundBrush = Brushes.Purple;
                        }
                    }

                    if (backgroundBrush != null)
                    {
                        g.FillRectangle(backgroundBrush, rc);
                    }

                    g.DrawString(strHeaderText, m_fntSignals, foregroundBrush, rc, sf);

                    if (customBackBrush != null)
                    {
                        customBackBrush.Dispose();
                        customFgBrush.Dispose();
                    }
                }

                if (null != oSignal
                    && oSignal.HasFamily
                    && oSignal.FamilyRsn != uLastFamily
                    && !isFamilyRect)
                {
                    SignalFamily family = oSignal.Family;
                    string strFamilyName = family.Name;
                    Rectangle rcFamily = new Rectangle(-1, y + 1, FamilyRectHeight, 0);
                    Size textSize = Size.Ceiling(g.MeasureString(strFamilyName, font));

                    rcFamily.Height = GetFamilyRegion_Source(nSource) * SIZE_Xpoint - 2;

                    if (rcFamily.IntersectsWith(rcClip))
                    {
                        if (textSize.Width >= rcFamily.Height)
                        {
                            strFamilyName = family.Nick;
                            textSize = Size.Ceiling(g.MeasureString(strFamilyName, font));

                            if (textSize.Width >= rcFamily.Height)
                                strFamilyName = null;
                        }

                        using (SolidBrush brushBack = new SolidBrush(family.BackgroundColor.ToDrawingColor()))
                        using (SolidBrush brushFore = new SolidBrush(family.ForegroundColor.ToDrawingColor()))
                        {
                            g.FillRectangle(backgroundBrush = brushBack, rcFamily);
                            if (strFamilyName != null)
                            {
                                // The family name is rotated so it runs along the vertical strip.
                                Rectangle rcClipped = new Rectangle(-rcFamily.Bottom, 0, rcFamily.Height, rcFamily.Width);
                                GraphicsContainer gs = g.BeginContainer();
                                g.RotateTransform(270);
                                g.DrawString(strFamilyName, font, foregroundBrush = brushFore, rcClipped, sr);
                                g.EndContainer(gs);
                            }
                            g.DrawRectangle(Pens.Black, rcFamily);
                        }
                    }
                }
                uLastFamily = oSignal != null ? oSignal.FamilyRsn : 0;

                y += SIZE_Xpoint;
            }

            sf.Dispose();
            sr.Dispose();

            g.EndContainer(graphicsState);

            selectBrush.Dispose();
            selectTextBrush.Dispose();
            invertedSelectBrush.Dispose();
            invertedSelectTextBrush.Dispose();
        }

        /// <summary>
        /// Paints only the crosspoint cells inside the clip rectangle. The icon for each cell comes
        /// from how the target's physical, virtual, primary and effective sources relate to that
        /// source row. Columns are skipped when the target slot is a collapsed header, and cells
        /// are skipped when the source slot is one.
        /// </summary>
        private void panelMatrix_Paint_Original(object sender, PaintEventArgs e)
        {
            int x, y, nSource, nSourceSlot, nTargetSlot;
            Graphics g = e.Graphics;
            bool isOutOfScope;
            GraphicsContainer graphicsState1, graphicsState2;
            SignalHolder oSignals = Kernel.Instance.Signals;

            if (m_oView == null) return;

            Image image = Images.MatrixXpoint;
            Image imageBlind = Images.MatrixXpoint_Blind;
            Image imageLocked = Images.MatrixXpoint_Locked;
            Image imageVirtual = Images.MatrixXpoint_Virtual;
            Image imageTieline = Images.MatrixXpoint_Tieline;
            Image imageEffective = Images.MatrixXpoint_Effective;
            Image imageBlindSource = Images.MatrixXpoint_SourceBlind;
            Image imageVirtualLocked = Images.MatrixXpoint_VirtualLocked;
            Image imageTielineLocked = Images.MatrixXpoint_TielineLocked;
            Image imageVirtualTieline = Images.MatrixXpoint_VirtualTieline;
            Image imageTielinePhysical = Images.MatrixXpoint_TielinePhysical;
            Image imagePhysicalVirtual = Images.MatrixXpoint_PhysicalVirtual;
            Image imageVirtualPhysical = Images.MatrixXpoint_VirtualPhysical;
            Image imagePhysicalInternal = Images.MatrixXpoint_PhysicalInternal;
            Image imageEffectiveInternal = Images.MatrixXpoint_EffectiveInternal;
            Image imagePhysicalVirtualBlind = Images.MatrixXpoint_PhysicalVirtualBlind;

            var darkPen = new Pen(SystemColors.ControlDark);
            Color reverted1x1Color = UiTools.DarkenColor(BackColor, 15);
            var reverted1x1Brush = new SolidBrush(reverted1x1Color);
            var bothReverted1x1Brush = new SolidBrush(Color.FromArgb(
                reverted1x1Color.A,
                (int)(reverted1x1Color.R * 0.9f),
                (int)(reverted1x1Color.G * 0.9f),
                reverted1x1Color.B));
            var outOfScopeBrush = new SolidBrush(UiTools.DarkenColor(BackColor, 30));
            var blindBrush = new SolidBrush(Color.FromArgb(160, Color.White));
            var hlDestSourceBrush = new SolidBrush(Color.FromArgb(64, SystemColors.Highlight));

            Size szMatrix = GetMatrixSize();
            Point ptScroll = GetScrollPosition();

            Rectangle rcClip = Rectangle.Intersect(
                e.ClipRectangle,
                GetMatrixCanvasRect());

            g.SetClip(rcClip);
            // After the offset, rcClip is in document coordinates, so the first and last visible
            // slots can be worked out directly. Example: with scroll X at -170 and a clip starting
            // at 0, nFirstSlotX is 170 / 17 = 10.
            rcClip.Offset(-ptScroll.X, -ptScroll.Y);

            graphicsState1 = g.BeginContainer();

            g.TranslateTransform(ptScroll.X, 0);
            int nFirstSlotX = rcClip.X / SIZE_Xpoint;
            // One extra slot is added to cover a partially visible cell, and the result is capped
            // at the view size.
            int nLastSlotX = Math.Min(nFirstSlotX + rcClip.Width / SIZE_Xpoint + 1, m_oView.TargetCount);
            int nFirstSlotY = rcClip.Y / SIZE_Xpoint;
            int nLastSlotY = Math.Min(nFirstSlotY + rcClip.Height / SIZE_Xpoint + 1, m_oView.SourceCount);

            x = nFirstSlotX * SIZE_Xpoint;

            // This is computed once per paint, because blind-source membership is checked for
            // every cell below.
            var blindSources = FindBlindSources();

            for (nTargetSlot = nFirstSlotX; nTargetSlot < nLastSlotX; nTargetSlot++)
            {
                var targetIndex = GetTargetAt(nTargetSlot);
                var targetSignal = m_oView.GetTarget(targetIndex);

                y = nFirstSlotY * SIZE_Xpoint;

                if (targetSignal != null && GetCollapsedTargets(nTargetSlot) == 0)
                {
                    graphicsState2 = g.BeginContainer();

                    g.TranslateTransform(0, ptScroll.Y);

                    isOutOfScope = true;

                    for (
                        nSource = y, nSourceSlot = nFirstSlotY;
                        nSourceSlot < nLastSlotY;
                        nSourceSlot++)
                    {
                        var sourceIndex = GetSourceAt(nSourceSlot);
                        var sourceSignal = m_oView.GetSource(sourceIndex);
                        Rectangle rc = new Rectangle(
                            x,
                            nSource,
                            SIZE_Xpoint,
                            SIZE_Xpoint);

                        if (rc.IntersectsWith(rcClip) && sourceSignal != null && GetCollapsedSources(nSourceSlot) == 0)
                        {
                            // A target is not drawn against itself when NoLoopback is set.
                            if (targetSignal.Rsn != sourceSignal.Rsn || !targetSignal.NoLoopback)
                            {
                                Image asset = image;
                                bool isTielineLink = false;

                                if (IsConnectable_Original(
                                        targetSignal,
                                        sourceSignal,
                                        out isTielineLink))
                                {
                                    if (targetSignal.IsReverted1x1 || sourceSignal.IsReverted1x1)
                                    {
                                        if (targetSignal.IsReverted1x1 && sourceSignal.IsReverted1x1)
                                            g.FillRectangle(bothReverted1x1Brush, rc);
                                        else
                                            g.FillRectangle(reverted1x1Brush, rc);
                                    }

                                    // Etched cell outlines mark routable pairs: the same layer, a
                                    // physical multi-layer source, or a virtual side that is not
                                    // paired with a tieline.
                                    bool isSameLayer = targetSignal.TargetLayer == sourceSignal.SourceLayer;
                                    bool isMultiLayerSource = sourceSignal.SourceLayers.Contains(targetSignal.TargetLayer)
                                              && !sourceSignal.IsVirtual
                                              && !targetSignal.IsVirtual;
                                    bool isVirtualUnpaired = targetSignal.IsVirtual && !sourceSignal.IsTieline
                                              || sourceSignal.IsVirtual && !targetSignal.IsTieline;
                                    if (isSameLayer || isMultiLayerSource || isVirtualUnpaired)
                                    {
                                        int size = SIZE_Xpoint - 2, farEdge = SIZE_Xpoint - 1;
                                        Point[] highlightLine =
                                                {
                                            new Point(x, size + nSource),
                                            new Point(x, nSource),
                                            new Point(size + x, nSource)
                                        };
                                        Point[] shadowLine =
                                                {
                                            new Point(x, farEdge + nSource),
                                            new Point(farEdge + x, farEdge + nSource),
                                            new Point(farEdge + x, nSource)
                                        };
                                        g.DrawLines(darkPen, shadowLine);
                                        g.DrawLines(Pens.White, highlightLine);
                                    }
                                    else if (isTielineLink
                                             && !sourceSignal.IsTieline
                                             && !targetSignal.IsTieline
                                             && !sourceSignal.IsVirtual
                                             && !targetSignal.IsVirtual)
                                    {
                                        int size = SIZE_Xpoint / 2;

                                        Point[] highlightLine =
                                                {
                                            new Point(x + 2, size + nSource),
                                            new Point(x + size, nSource + 2),
                                            new Point(SIZE_Xpoint + x - 4, nSource + size - 1)
                                        };
                                        Point[] shadowLine =
                                                {
                                            new Point(x + 3, size + nSource + 1),
                                            new Point(x + size, SIZE_Xpoint + nSource - 3),
                                            new Point(SIZE_Xpoint + x - 3, nSource + size)
                                        };

                                        g.DrawLines(Pens.White, highlightLine);
                                        g.DrawLines(darkPen, shadowLine);

                                        if (targetSignal.IsLockedTarget)
                                        {
                                            asset = imageTielineLocked;
                                        }
                                        else
                                        {
                                            asset = imageTieline;
                                        }
                                    }

                                    rc.Inflate(-2, -2);
                                    rc.Offset(-1, -1);
                                    // The order of the cases sets the priority. The physical route
                                    // is checked first, then the virtual, then the primary, then
                                    // the effective source, and blind-source hints come last.
                                    // Reordering them changes which icon wins when several match.
                                    if (targetSignal.SourcePhysical == sourceSignal.Rsn)
                                    {
                                        if (targetSignal.SourcePrimary != 0)
                                        {
                                            Signal priSig = oSignals[targetSignal.SourcePrimary];
                                            if (null != priSig)
                                            {
                                                if (priSig.IsVirtual)
                                                {
                                                    asset =
                                                        sourceSignal.IsBlindSource
                                                            ? imagePhysicalVirtualBlind
                                                            : imagePhysicalVirtual;
                                                }
                                                else if ((sourceSignal.IsBlindSource || targetSignal.DefaultBlindSource == sourceSignal.Rsn)
                                                 && !targetSignal.IsLockedTarget
                                                 && !targetSignal.IsTieline)
                                                {
                                                    if (targetSignal.SourcePrimaryWithInternal != 0
                                                    && targetSignal.SourcePrimaryWithInternal != sourceSignal.Rsn)
                                                    {
                                                        asset = imagePhysicalVirtualBlind;
                                                    }
                                                    else
                                                    {
                                                        asset = imageBlind;
                                                    }
                                                }
                                                else if (targetSignal.IsTieline
                                                    || sourceSignal.IsTieline
                                                    && targetSignal.SourcePrimaryWithInternal != 0)
                                                {
                                                    if (oSignals.Any(s => s.SourcePhysical == targetSignal.Rsn))
                                                    {
                                                        asset = imageTielinePhysical;
                                                    }
                                                    else if (sourceSignal.IsBlindSource)
                                                    {
                                                        asset = imageBlind;
                                                    }
                                                }
                                                else if (targetSignal.SourcePrimaryWithInternal != 0
                                                         && targetSignal.SourcePrimaryWithInternal != sourceSignal.Rsn
                                                         && !sourceSignal.IsTieline)
                                                {
                                                    asset = imagePhysicalVirtual;
                                                }
                                            }
                                        }
                                        // The lock icon always replaces any physical-route icon
                                        // chosen above.
                                        if (targetSignal.IsLockedTarget)
                                        {
                                            asset = imageLocked;
                                        }
                                        g.DrawImage(asset, rc);
                                        isOutOfScope = false;
                                    }
                                    else if (targetSignal.SourceVirtual == sourceSignal.Rsn)
                                    {
                                        if (targetSignal.SourcePhysical != 0
                                            && targetSignal.SourcePhysical != targetSignal.SourceVirtual)
                                        {
                                            g.DrawImage(imagePhysicalVirtual, rc);
                                        }
                                        else
                                        {
                                            g.DrawImage(
                                                targetSignal.IsLockedTarget
                                                    ? imageVirtualLocked
                                                    : imageVirtual,
                                                rc);
                                        }
                                        isOutOfScope = false;
                                    }
                                    else if (targetSignal.SourcePrimary == sourceSignal.Rsn)
                                    {
                                        if (isTielineLink
                                            && !sourceSignal.IsTieline
                                            && !targetSignal.IsTieline
                                            && !sourceSignal.IsVirtual
                                            && !targetSignal.IsVirtual)
                                        {
                                            g.DrawImage(asset, rc);
                                        }
                                        else if (targetSignal.IsVirtual)
                                        {
                                            g.DrawImage(
                                                targetSignal.IsLockedTarget
                                                    ? imageVirtualLocked
                                                    : imageVirtual,
                                                rc);
                                        }
                                        else if (sourceSignal.IsVirtual)
                                        {
                                            g.DrawImage(
                                                targetSignal.IsLockedTarget
                                                    ? imageTielineLocked
                                                    : imageVirtualPhysical,
                                                rc);
                                        }
                                        else if (targetSignal.SourcePrimaryWithInternal != 0)
                                        {
                                            g.DrawImage(
                                                targetSignal.IsLockedTarget
                                                    ? imageLocked
                                                    : imagePhysicalInternal,
                                                rc);
                                        }
                                        else
                                        {
                                            g.DrawImage(asset, rc);
                                        }
                                        isOutOfScope = false;
                                    }
                                    else if (targetSignal.SourceEffective == sourceSignal.Rsn
                                             && (targetSignal.SourceVirtual != targetSignal.SourceEffective)
                                             && (targetSignal.SourceEffective != targetSignal.SourcePhysical))
                                    {
                                        if (targetSignal.IsVirtual)
                                        {
                                            g.DrawImage(
                                                targetSignal.IsLockedTarget
                                                    ? imageVirtualLocked
                                                    : imageVirtual,
                                                rc);
                                        }
                                        else if (targetSignal.SourcePrimaryWithInternal != 0)
                                        {
                                            g.DrawImage(imageEffectiveInternal, rc);
                                        }
                                        else
                                        {
                                            g.DrawImage(imageEffective, rc);
                                        }
                                        isOutOfScope = false;
                                    }
                                    else if (blindSources.Contains(targetSignal.SourcePrimary)
                                             && targetSignal.DefaultBlindSource == sourceSignal.Rsn)
                                    {
                                        g.DrawImage(imageBlindSource, rc);
                                    }
                                    else if ((!isTielineLink && sourceSignal.IsBlindSource)
                                             || targetSignal.DefaultBlindSource == sourceSignal.Rsn)
                                    {
                                        g.DrawImage(imageBlindSource, rc);
                                    }
                                    else if (isTielineLink
                                             && oSignals[targetSignal.SourcePrimary] != null
                                             && sourceSignal.Rsn == oSignals[targetSignal.SourcePrimary].SourcePrimary)
                                    {
                                        g.DrawImage(targetSignal.IsLockedTarget ? imageTielineLocked : imageVirtualTieline, rc);
                                    }
                                }
                            }
                        }

                        nSource += SIZE_Xpoint;
                    }
                    g.EndContainer(graphicsState2);
                }
                else
                {
                    isOutOfScope = false;
                }

                if (targetSignal != null)
                {
                    // A full paint records which columns show no active crosspoint, and partial
                    // repaints reuse that record. This way a single-column invalidate still shows
                    // the effective source name over an empty column.
                    if ((m_bStoreDrawnSourceNames && isOutOfScope) || (!m_bStoreDrawnSourceNames && m_aDrawnSourceNames[nTargetSlot]))
                    {
                        var effectiveSourceSignal = oSignals[targetSignal.SourceEffective];
                        if (effectiveSourceSignal != null)
                        {
                            Rectangle rc = new Rectangle(x, 0, SIZE_Xpoint, 0);
                            // The text width is measured to size the label, and the rectangle is
                            // then rotated 270 degrees so the name runs up the column.
                            rc.Height = Size.Ceiling(g.MeasureString(effectiveSourceSignal.Name, m_fntSignals)).Width;
                            rc.X = -rc.Bottom;
                            rc.Y = x;
                            rc.Width = rc.Bottom;
                            rc.Height = SIZE_Xpoint;

                            GraphicsContainer gs = g.BeginContainer();
                            g.RotateTransform(270);
                            g.FillRectangle(blindBrush, rc);
                            g.DrawString(effectiveSourceSignal.Name, m_fntSignals, Brushes.Blue, rc);
                            g.EndContainer(gs);
                        }

                        m_aDrawnSourceNames[nTargetSlot] = true;
                    }
                    else if (m_bStoreDrawnSourceNames && !isOutOfScope)
                    {
                        m_aDrawnSourceNames[nTargetSlot] = false;
                    }
                }

                x += SIZE_Xpoint;
            }

            g.EndContainer(graphicsState1);

            hlDestSourceBrush.Dispose();

            darkPen.Dispose();
            reverted1x1Brush.Dispose();
            bothReverted1x1Brush.Dispose();
            outOfScopeBrush.Dispose();
            blindBrush.Dispose();

            // Only a full repaint clears the pending flag. The store flag is then turned back on
            // so the next paint records state again unless an invalidate turns it off.
            if (m_bStoreDrawnSourceNames)
            {
                m_bMatrixUpdatePending = false;
            }
            m_bStoreDrawnSourceNames = true;
        }

        /// <summary>
        /// Connectable means the target has a layer that matches the source's primary layer or one
        /// of its layers. Failing that, one of the target's tieline links must lead to one of the
        /// source's layers, and that case sets isTielineLink. A tieline target cannot use a link
        /// through the source's extra layers.
        /// </summary>
        private bool IsConnectable_Original(Signal targetSignal, Signal sourceSignal, out bool isTielineLink)
        {
            isTielineLink = false;

            if (targetSignal.TargetLayer == 0
                || (targetSignal.TargetLayer != sourceSignal.SourceLayer
                    && !sourceSignal.SourceLayers.Contains(targetSignal.TargetLayer)))
            {
                if (!(isTielineLink = targetSignal.TielineLinks.Any(linkRsn =>
                                                                linkRsn == sourceSignal.SourceLayer)))
                {
                    if (targetSignal.IsTieline
                        || !(isTielineLink = targetSignal.TielineLinks.Any(targetLinkRsn =>
                            sourceSignal.SourceLayers.Any(sourceLinkRsn =>
                            sourceLinkRsn == targetLinkRsn))))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private Size GetMatrixSize()
        {
            if (m_oView != null)
            {
                return new Size(
                    m_oView.TargetCount * SIZE_Xpoint,
                    m_oView.SourceCount * SIZE_Xpoint);
            }
            return new Size(0, 0);
        }

        private ulong GetTargetFamily(int nTarget)
        {
            Signal signal = m_oView.GetTarget(nTarget);
            return signal != null ? signal.FamilyRsn : 0;
        }

        private ulong GetSourceFamily(int nSource)
        {
            Signal signal = m_oView.GetSource(nSource);
            return signal != null ? signal.FamilyRsn : 0;
        }

        private Point GetScrollPosition()
        {
            return new Point(-scrollX.Value, -scrollY.Value);
        }

        /// <summary>
        /// Measures the contiguous run of same-family signals around nSignal. It reports in
        /// nStartBefore how many signals in that run come before nSignal. The walk stops at a null
        /// signal, which includes any index outside the view. Example: if indexes 3 to 7 share a
        /// family, nSignal 5 returns 5 and sets nStartBefore to 2.
        /// </summary>
        private int GetFamilyRegion_Target(int nSignal, ref int nStartBefore)
        {
            Signal signal = m_oView.GetTarget(nSignal);
            int nCount = 0;

            if (signal != null)
            {
                ulong uFamily = signal.FamilyRsn;
                int i;

                i = nSignal;
                while (signal != null && uFamily == signal.FamilyRsn)
                {
                    --i;
                    ++nCount;
                    signal = m_oView.GetTarget(i);
                }

                // The backward walk counted nSignal itself. One is removed so that the forward
                // walk, which starts at nSignal again, does not count it twice.
                --nCount;
                ++i;
                // nStartBefore is the number of signals before nSignal. Callers subtract it from
                // the clicked slot to find where the region starts.
                nStartBefore = nCount;
                i = nSignal;
                signal = m_oView.GetTarget(i);
                while (signal != null && uFamily == signal.FamilyRsn)
                {
                    ++i;
                    ++nCount;
                    signal = m_oView.GetTarget(i);
                }
            }

            return nCount;
        }

        /// <summary>
        /// This overload is for callers that need only the run length.
        /// </summary>
        private int GetFamilyRegion_Target(int nSignal)
        {
            int i = 0;
            return GetFamilyRegion_Target(nSignal, ref i);
        }

        /// <summary>
        /// This is the source counterpart of GetFamilyRegion_Target, with the same counting and the
        /// same nStartBefore rule.
        /// </summary>
        private int GetFamilyRegion_Source(int nSignal, ref int nStartBefore)
        {
            Signal signal = m_oView.GetSource(nSignal);
            int nCount = 0;

            if (signal != null)
            {
                ulong uFamily = signal.FamilyRsn;
                int i;

                i = nSignal;
                while (signal != null && uFamily == signal.FamilyRsn)
                {
                    --i;
                    ++nCount;
                    signal = m_oView.GetSource(i);
                }

                --nCount;
                ++i;
                nStartBefore = nCount;
                i = nSignal;
                signal = m_oView.GetSource(i);
                while (signal != null && uFamily == signal.FamilyRsn)
                {
                    ++i;
                    ++nCount;
                    signal = m_oView.GetSource(i);
                }
            }

            return nCount;
        }

        private int GetFamilyRegion_Source(int nSignal)
        {
            int i = 0;
            return GetFamilyRegion_Source(nSignal, ref i);
        }

        private void InvalidateAllPanels()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidDelegate0(InvalidateAllPanels));
                return;
            }
            m_bStoreDrawnSourceNames = true;
            panelTargets.Invalidate();
            panelSources.Invalidate();
            panelMatrix.Invalidate();
        }
        #endregion Event handling

        #region Fields
        private const int ConfirmationMode_Off = 0;
        private const int ConfirmationMode_Show = 1;
        private const int ConfirmationMode_NoBlind = 2;
        private const int Matrix_Lock_Blink_Times = 8;

        private int FamilyRectHeight = 15;

        private int SIZE_Xpoint = 17;

        View m_oView;

        Rectangle m_rcDragStart;

        bool m_bFindSource;

        bool m_bInitialReadOnly;
        int m_nMatrixLockBlink;

        bool[] m_aDrawnSourceNames;

        bool m_bStoreDrawnSourceNames = true;

        Point m_ptHilightedXpoint = new Point(-1, -1);

        List<int> m_aSelectedTargetSlots = new List<int>();

        int m_nSelectedSourceSlot = -1;

        int m_nFirstShiftSelectedSlot = -1;

        List<Signal> m_targetsToLock;
        List<Signal> m_targetsToUnlock;

        private PanelContext _panelContext;

        readonly Dictionary<int, ToolStripMenuItem> m_aSignalLabelMenuItems =
            new Dictionary<int, ToolStripMenuItem>();

        bool m_bMatrixUpdatePending = false;

        private bool _reloadHeaders;

        /// <summary>
        /// This is static, so splitter positions survive the control being re-created for the same
        /// wrapper. Item1 is for sources and Item2 for targets.
        /// </summary>
        private static Dictionary<ulong, Tuple<int /*Source Distance*/, int /*Target Distance*/>> _distances
           = new Dictionary<ulong, Tuple<int, int>>();
        #endregion Fields

        #region Private members

        /// <summary>
        /// Change notifications restart a timer instead of repainting at once, so a burst of
        /// updates becomes a single repaint.
        /// </summary>
        void View_Refresh(object oSender, EventArgs e)
        {
            m_bMatrixUpdatePending = true;
            if (IsHandleCreated)
            {
                timerDelayedInvalidate.Stop();
                timerDelayedInvalidate.Start();
            }
        }

        void Signals_EntriesUpdate(object sender, EntriesUpdateEventArgs<Signal> e)
        {
            m_bMatrixUpdatePending = true;
            if (IsHandleCreated)
            {
                timerDelayedInvalidate.Stop();
                timerDelayedInvalidate.Start();
            }

            // This relies on "Jump to..." being item 3, after the Lock, Unlock and separator items
            // added in OnLoad. Before OnLoad there is no menu yet, and OnLoad fills it.
            if (contextMenuStripFamilies.Items.Count < 4)
            {
                return;
            }

            ToolStripMenuItem itemJumpTo = (ToolStripMenuItem)contextMenuStripFamilies.Items[3];
            itemJumpTo.DropDownItems.Clear();
            PopulateFamilyDropDownItems(itemJumpTo);
            // Adding an item that is already in the collection moves it to the end instead of
            // duplicating it.
            contextMenuStripFamilies.Items.Add(itemJumpTo);
        }

        void PopulateFamilyDropDownItems(ToolStripMenuItem jumptoItem)
        {
            foreach (SignalFamily family in Kernel.Instance.Signals.SignalFamilies)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(family.Name);
                item.BackColor = family.BackgroundColor.ToDrawingColor();
                item.ForeColor = family.ForegroundColor.ToDrawingColor();
                item.Click += FamilyMenuItem_Click;
                item.Tag = family;
                jumptoItem.DropDownItems.Add(item);
            }
        }

        void timerDelayedInvalidate_Tick(object sender, EventArgs e)
        {
            timerDelayedInvalidate.Stop();
            panelMatrix.Invalidate();
            panelTargets.Invalidate();
            panelSources.Invalidate();
        }

        /// <summary>
        /// This maps the scroll value to pixels in proportion to the matrix size. When Maximum
        /// equals the matrix size, the result is just -Value.
        /// </summary>
        int ScrollPositionX { get { return -(int)(((long)scrollX.Value * GetMatrixSize().Width) / (double)scrollX.Maximum + 0.5); } }
        int ScrollPositionY { get { return -(int)(((long)scrollY.Value * GetMatrixSize().Height) / (double)scrollY.Maximum + 0.5); } }
        #endregion Private members

        public int ViewLabelIndex { get; private set; }

        /// <summary>
        /// Maps a visible slot to a signal index by skipping the hidden members of collapsed
        /// regions before it. A slot that starts a collapsed region returns a negative value,
        /// -index - 1, so callers can tell a collapsed family header from a real signal. Example:
        /// with one region {Start 2, Count 4}, slot 3 maps to index 3 + 4 - 1 = 6, and slot 2 maps
        /// to -(2 + 3) - 1 = -6.
        /// </summary>
        private int GetTargetAt(int nSlot)
        {
            var nTargetIndex = nSlot;
            // BinarySearch needs m_aCollapsedTargets sorted by Start. SignalRegion compares by
            // Start only, so a Count of 0 is enough for the probe.
            var collapsedTargetIndex = m_aCollapsedTargets.BinarySearch(new SignalRegion(nSlot, 0));
            var isCollapsedTarget = false;

            if (collapsedTargetIndex < 0)
            {
                // A miss gives the complement of the insertion point. Subtracting one more picks
                // the last region that starts before this slot, or -1 when there is none.
                collapsedTargetIndex = ~collapsedTargetIndex - 1;
            }
            else
            {
                isCollapsedTarget = true;
            }

            // Every region up to and including the one found hides Count - 1 signals, because its
            // first slot stays visible as the header.
            for (int i = 0; i <= collapsedTargetIndex; i++)
            {
                nTargetIndex += m_aCollapsedTargets[i].Count - 1;
            }

            // Region starts are stored in slot coordinates already shifted by the regions before
            // them, which is why an index can be added up from the region list alone.
            return isCollapsedTarget ? -nTargetIndex - 1 : nTargetIndex;
        }

        /// <summary>
        /// This is the source counterpart of GetTargetAt. It keeps the same encoding, where a
        /// negative return means a collapsed family header at index -result - 1.
        /// </summary>
        private int GetSourceAt(int nSlot)
        {
            var nSourceIndex = nSlot;
            var sourceCollapseIndex = m_aCollapsedSources.BinarySearch(new SignalRegion(nSlot, 0));
            var isCollapsedSource = false;

            if (sourceCollapseIndex < 0)
            {
                sourceCollapseIndex = ~sourceCollapseIndex - 1;
            }
            else
            {
                isCollapsedSource = true;
            }

            for (int i = 0; i <= sourceCollapseIndex; i++)
            {
                nSourceIndex += m_aCollapsedSources[i].Count - 1;
            }

            return isCollapsedSource ? -nSourceIndex - 1 : nSourceIndex;
        }

        /// <summary>
        /// Returns how many signals a collapsed region holds when the slot is its header, and 0 for
        /// any other slot. Painting uses a non-zero result to skip the crosspoint column.
        /// </summary>
        private int GetCollapsedTargets(int nSlot)
        {
            var index = m_aCollapsedTargets.BinarySearch(new SignalRegion(nSlot, 0));
            if (index < 0)
                return 0;

            return m_aCollapsedTargets[index].Count;
        }

        private int GetCollapsedSources(int nSlot)
        {
            var index = m_aCollapsedSources.BinarySearch(new SignalRegion(nSlot, 0));
            if (index < 0)
                return 0;

            return m_aCollapsedSources[index].Count;
        }

        /// <summary>
        /// Repaints one target column in header coordinates, and in matrix coordinates too when
        /// asked. When the highlighted target has a family, the family strip is left out so it does
        /// not flicker.
        /// </summary>
        private void InvalidateTargetSlot(int nSlot, bool bTargetsPanel, bool bMatrixPanel)
        {
            if (m_oView != null)
            {
                if (bTargetsPanel)
                {
                    var rcTargetSlot = new Rectangle(nSlot * SIZE_Xpoint, 0, SIZE_Xpoint, panelTargets.Height);
                    var nForegroundTarget = GetTargetAt(m_ptHilightedXpoint.X);
                    if (nForegroundTarget >= 0)
                    {
                        var oForegroundSignal = m_oView.GetTarget(nForegroundTarget);
                        if (oForegroundSignal != null && oForegroundSignal.HasFamily)
                        {
                            rcTargetSlot.Y += FamilyRectHeight;
                            rcTargetSlot.Height -= FamilyRectHeight;
                        }
                    }

                    var clientRect = DocumentToView_Targets(rcTargetSlot);

                    // If the invalidated target slot is outside the client ret, don't invalidate
                    if (clientRect.X >= 0)
                    {
                        panelTargets.Invalidate(clientRect);
                    }
                }

                // While a delayed full repaint is pending, per-column matrix invalidation is
                // skipped because the timer will repaint everything.
                if (bMatrixPanel && !m_bMatrixUpdatePending)
                {
                    // A partial repaint must replay the overlay of source names from the last full
                    // paint instead of recalculating it. See m_aDrawnSourceNames in the matrix
                    // paint.
                    m_bStoreDrawnSourceNames = false;

                    var rcTargetSlot = new Rectangle(DocumentToViewX(nSlot * SIZE_Xpoint), 0, SIZE_Xpoint, panelMatrix.Height);
                    panelMatrix.Invalidate(rcTargetSlot);
                }
            }
        }

        /// <summary>
        /// This is the source counterpart of InvalidateTargetSlot, using row rectangles.
        /// </summary>
        private void InvalidateSourceSlot(int nSlot, bool bSourcesPanel, bool bMatrixPanel)
        {
            if (m_oView != null)
            {
                if (bSourcesPanel)
                {
                    var rcSourceSlot = new Rectangle(0, nSlot * SIZE_Xpoint, panelSources.Width, SIZE_Xpoint);
                    var nForegroundSource = GetSourceAt(m_ptHilightedXpoint.Y);
                    if (nForegroundSource >= 0)
                    {
                        var oForegroundSignal = m_oView.GetSource(nForegroundSource);
                        if (oForegroundSignal != null && oForegroundSignal.HasFamily)
                        {
                            rcSourceSlot.X += FamilyRectHeight;
                            rcSourceSlot.Width -= FamilyRectHeight;
                        }
                    }

                    panelSources.Invalidate(DocumentToView_Sources(rcSourceSlot));
                }

                if (bMatrixPanel && !m_bMatrixUpdatePending)
                {
                    if (!m_bMatrixUpdatePending)
                    {
                        m_bStoreDrawnSourceNames = false;
                    }

                    var rcSourceSlot = new Rectangle(0, DocumentToViewY(nSlot * SIZE_Xpoint), panelMatrix.Width, SIZE_Xpoint);
                    panelMatrix.Invalidate(rcSourceSlot);
                }
            }
        }

        #region Private control event handling

        /// <summary>
        /// Both splitters are saved on every move. splitContainer2 also drives splitContainer3 so
        /// the target headers stay lined up with the matrix columns.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            _distances[this.Wrapper.Rsn] = Tuple.Create(splitContainer2.SplitterDistance, splitContainer1.SplitterDistance);
            panelTargets.Invalidate(false);
            panelSources.Invalidate(false);
        }

        private void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            _distances[this.Wrapper.Rsn] = Tuple.Create(splitContainer2.SplitterDistance, splitContainer1.SplitterDistance);
            panelTargets.Invalidate(false);
            panelSources.Invalidate(false);
            splitContainer3.SplitterDistance = splitContainer2.SplitterDistance;
        }

        private Rectangle GetMatrixCanvasRect()
        {
            return new Rectangle(0, 0, scrollY.Left, scrollX.Top);
        }

        /// <summary>
        /// Left clicks on a crosspoint connect the source to the clicked target. If the clicked
        /// target is part of the selection, every selected target is connected. While the matrix is
        /// locked, the click only blinks the lock button.
        /// </summary>
        private void panelMatrix_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_bReadOnly)
                {
                    BlinkMatrixLock();
                    return;
                }

                // The canvas stops at the scroll bars, so clicks on them are ignored here.
                if (!GetMatrixCanvasRect().Contains(e.Location))
                {
                    return;
                }

                var xScaled = ViewToDocumentX(e.X);
                var yScaled = ViewToDocumentY(e.Y);
                var nTargetSlot = xScaled / SIZE_Xpoint;
                var nTargetIndex = GetTargetAt(nTargetSlot);
                var nSourceSlot = yScaled / SIZE_Xpoint;
                var nSourceIndex = GetSourceAt(nSourceSlot);
                // Negative indexes are collapsed family headers, which cannot be connected.
                if (nTargetIndex >= 0 && nSourceIndex >= 0)
                {
                    var targetSignal = m_oView.GetTarget(nTargetIndex);
                    var sourseSignal = m_oView.GetSource(nSourceIndex);

                    if (targetSignal == null || sourseSignal == null) return;

                    // Tieline signals are drawn in the grid but are never routed from a click.
                    bool areConnectable = !targetSignal.IsTieline && !sourseSignal.IsTieline;

                    IEnumerable<Message> messages;

                    // ConfirmationMode values: 0 sends without asking. 1 asks for every change. 2
                    // skips asking for targets whose current primary source is a blind source.
                    if (ConfirmationMode != ConfirmationMode_Off)
                    {
                        IEnumerable<ChangeConfirmationItem> data = null;

                        var oSignalHolder = Kernel.Instance.Signals;
                        if (IsTargetSlotSelected(nTargetSlot))
                        {
                            if (ConfirmationMode == ConfirmationMode_Show)
                            {
                                // One confirmation row is built per distinct selected target that
                                // is valid and would actually change source. Targets already on
                                // this source are left out.
                                data = m_aSelectedTargetSlots
                                .Distinct()
                                .Select(slot => new { slot, index = GetTargetAt(slot) })
                                .Where(a => a.index >= 0)
                                .Select(a => new { a, targetSignal = m_oView.GetTarget(a.index) })
                                .Select(a => new { a, sourceSignal = m_oView.GetSource(nSourceIndex) })
                                .Where(a => a.a.targetSignal != null && a.sourceSignal != null)
                                .Select(a => new { a, currentSourceSingal = oSignalHolder[a.a.targetSignal.SourcePrimary] })
                                .Where(a => a.currentSourceSingal != a.a.sourceSignal)
                                .Select(a => new ChangeConfirmationItem(
                                        a.a.a.targetSignal.Name,
                                        a.currentSourceSingal != null ? a.currentSourceSingal.Name : "None",
                                        a.a.sourceSignal.Name,
                                        a.a.a.targetSignal.IsLockedTarget));
                            }
                            else
                            {
                                // This matches the Show branch, but also leaves out targets
                                // currently on a blind source, which is what
                                // ConfirmationMode_NoBlind means.
                                data = m_aSelectedTargetSlots
                                .Distinct()
                                .Select(slot => new { slot, index = GetTargetAt(slot) })
                                .Where(a => a.index >= 0)
                                .Select(a => new { a, targetSignal = m_oView.GetTarget(a.index) })
                                .Select(a => new { a, sourceSignal = m_oView.GetSource(nSourceIndex) })
                                .Where(a => a.a.targetSignal != null && a.sourceSignal != null)
                                .Select(a => new { a, currentSourceSingal = oSignalHolder[a.a.targetSignal.SourcePrimary] })
                                .Where(a => a.currentSourceSingal == null || !a.currentSourceSingal.IsBlindSource)
                                .Where(a => a.currentSourceSingal != a.a.sourceSignal)
                                .Select(a => new ChangeConfirmationItem(
                                        a.a.a.targetSignal.Name,
                                        a.currentSourceSingal != null ? a.currentSourceSingal.Name : "None",
                                        a.a.sourceSignal.Name,
                                        a.a.a.targetSignal.IsLockedTarget));
                            }
                        }
                        else
                        {
                            var targetSignal1 = m_oView.GetTarget(nTargetIndex);
                            var sourceSignal1 = m_oView.GetSource(nSourceIndex);
                            if (targetSignal1 != null && sourceSignal1 != null)
                            {
                                var currentSourceSingal = oSignalHolder[targetSignal1.SourcePrimary];
                                // Reference inequality is enough here only if the holder indexer
                                // and the view return the same Signal instances.
                                if (currentSourceSingal != sourceSignal1)
                                {
                                    if (currentSourceSingal != null)
                                    {
                                        if (ConfirmationMode == ConfirmationMode_Show
                                            || ConfirmationMode == ConfirmationMode_NoBlind
                                            && !currentSourceSingal.IsBlindSource)
                                        {
                                            data = new ChangeConfirmationItem(
                                                targetSignal1.Name,
                                                currentSourceSingal.Name,
                                                sourceSignal1.Name,
                                                targetSignal1.IsLockedTarget)
                                            .ToEnumerable();
                                        }
                                    }
                                    else
                                    {
                                        data = new ChangeConfirmationItem(
                                            targetSignal1.Name,
                                            "None",
                                            sourceSignal1.Name,
                                            targetSignal1.IsLockedTarget)
                                        .ToEnumerable();
                                    }
                                }
                            }
                        }

                        // If every selected target is already on this source, the dialog is
                        // skipped and the connect messages are still sent.
                        if (data != null && data.Count() > 0)
                        {
                            using (var dlg = new Dialog_MatrixConfirmation(data))
                            {
                                dlg.StartPosition = FormStartPosition.CenterParent;
                                if (dlg.ShowDialog(this) == DialogResult.Cancel)
                                {
                                    areConnectable = false;
                                }
                            }
                        }
                    }

                    if (!areConnectable) return;

                    // Connect messages go to every distinct selected target with a non-zero Rsn.
                    // Targets left out of the confirmation list are still sent a message.
                    if (IsTargetSlotSelected(nTargetSlot))
                    {
                        messages = m_aSelectedTargetSlots
                        .Distinct()
                        .Select(slot => new { slot, index = GetTargetAt(slot) })
                        .Where(a => a.index >= 0)
                        .Select(a => new { a, rsn = m_oView.GetTargetRsn(a.index) })
                        .Where(a => a.rsn != 0)
                        .Select(a => (Message)new XpointConnectMessage(a.rsn, m_oView.GetSourceRsn(nSourceIndex), m_oView.Rsn));
                    }
                    else
                    {
                        messages = new XpointConnectMessage(m_oView.GetTargetRsn(nTargetIndex),
                            m_oView.GetSourceRsn(nSourceIndex), m_oView.Rsn)
                            .ToEnumerable<Message>();
                    }

                    // Without a panel context from OnLoad, nothing is dispatched and the click has
                    // no effect.
                    if (_panelContext != null)
                    {
                        _panelContext.RaiseDispatchRemoteMessage(Wrapper, messages);
                    }
                }
            }
        }

        /// <summary>
        /// Moving over the matrix repaints the header slots of the previous highlight and records
        /// the new crosspoint. The new slots are repainted by the next move or by mouse leave, not
        /// here.
        /// </summary>
        private void panelMatrix_MouseMove(object sender, MouseEventArgs e)
        {
            var xScaled = ViewToDocumentX(e.X);
            var yScaled = ViewToDocumentY(e.Y);
            var nTargetSlot = xScaled / SIZE_Xpoint;
            var nSourceSlot = yScaled / SIZE_Xpoint;

            var ptPreviousHighlight = m_ptHilightedXpoint;

            // Invalidation must come before the highlight point changes, because
            // InvalidateTargetSlot reads m_ptHilightedXpoint to size the rectangle.
            InvalidateTargetSlot(ptPreviousHighlight.X, true, false);
            InvalidateSourceSlot(ptPreviousHighlight.Y, true, false);

            m_ptHilightedXpoint = new Point(nTargetSlot, nSourceSlot);

            Focus();
        }

        private void panelMatrix_MouseUp(object sender, MouseEventArgs e)
        {
            m_rcDragStart = Rectangle.Empty;
        }

        private void panelTargets_MouseMove(object sender, MouseEventArgs e)
        {
            var nTargetSlot = ViewToDocumentX(e.X) / SIZE_Xpoint;

            InvalidateTargetSlot(m_ptHilightedXpoint.X, true, false);

            if (m_ptHilightedXpoint.Y >= 0)
            {
                InvalidateSourceSlot(m_ptHilightedXpoint.Y, true, false);
            }

            m_ptHilightedXpoint = new Point(nTargetSlot, -1);
        }

        private void panelSources_MouseMove(object sender, MouseEventArgs e)
        {
            var nSourceSlot = ViewToDocumentY(e.Y) / SIZE_Xpoint;

            InvalidateSourceSlot(m_ptHilightedXpoint.Y, true, false);

            if (m_ptHilightedXpoint.X >= 0)
            {
                InvalidateTargetSlot(m_ptHilightedXpoint.X, true, false);
            }

            m_ptHilightedXpoint = new Point(-1, nSourceSlot);
        }

        private void scrollX_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                panelTargets.Invalidate(false);
                panelMatrix.Invalidate(false);
            }
        }

        private void scrollY_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                panelSources.Invalidate(false);
                panelMatrix.Invalidate(false);
            }
        }

        private void splitContainer3_Panel1_MouseEnter(object sender, EventArgs e)
        {
            RemoveHighlighting();
        }

        private void RemoveHighlighting()
        {
            InvalidateSourceSlot(m_ptHilightedXpoint.Y, true, false);
            InvalidateTargetSlot(m_ptHilightedXpoint.X, true, false);
            m_ptHilightedXpoint = new Point(-1, -1);
        }

        /// <summary>
        /// Inserts a region and moves every later region's Start left by Count - 1. This keeps each
        /// Start in visible-slot coordinates. Example: with {10, 3} present, adding {2, 4} turns it
        /// into {7, 3}.
        /// </summary>
        private void AddCollapsedTargets(int nSlot, int nCount)
        {
            var collapsedTarget = new SignalRegion(nSlot, nCount);
            m_aCollapsedTargets.Add(collapsedTarget);
            // The list must stay sorted because GetTargetAt and the Remove methods depend on
            // BinarySearch.
            m_aCollapsedTargets.Sort();

            var nextSlot = m_aCollapsedTargets.BinarySearch(collapsedTarget) + 1;
            for (int i = nextSlot; i < m_aCollapsedTargets.Count; i++)
            {
                m_aCollapsedTargets[i] = m_aCollapsedTargets[i].Previous(collapsedTarget.Count - 1);
            }
        }

        /// <summary>
        /// nSlot must be the header slot of an existing region. If it is not, BinarySearch returns
        /// a negative index and the indexer throws.
        /// </summary>
        private void RemoveCollapsedTargets(int nSlot)
        {
            var region = new SignalRegion(nSlot, 0);
            var firstIndex = m_aCollapsedTargets.BinarySearch(region);

            region = m_aCollapsedTargets[firstIndex];
            m_aCollapsedTargets.RemoveAt(firstIndex);

            // This undoes the shift made in AddCollapsedTargets by moving later regions right by
            // Count - 1 once the hidden signals are visible again.
            for (int i = firstIndex; i < m_aCollapsedTargets.Count; i++)
            {
                m_aCollapsedTargets[i] = m_aCollapsedTargets[i].Next(region.Count - 1);
            }

        }
        /// <summary>
        /// This is the source counterpart of AddCollapsedTargets. It keeps the same rule that later
        /// Starts shift by Count - 1.
        /// </summary>
        private void AddCollapsedSources(int nSlot, int nCount)
        {
            var region = new SignalRegion(nSlot, nCount);
            m_aCollapsedSources.Add(region);
            m_aCollapsedSources.Sort();

            var nextSlot = m_aCollapsedSources.BinarySearch(region) + 1;
            for (int i = nextSlot; i < m_aCollapsedSources.Count; i++)
            {
                m_aCollapsedSources[i] = m_aCollapsedSources[i].Previous(region.Count - 1);
            }
        }

        /// <summary>
        /// nSlot must be the header slot of a collapsed source region, or the lookup throws.
        /// </summary>
        private void RemoveCollapsedSources(int nSlot)
        {
            var collapsedSource = new SignalRegion(nSlot, 0);
            var firstIndex = m_aCollapsedSources.BinarySearch(collapsedSource);

            collapsedSource = m_aCollapsedSources[firstIndex];
            m_aCollapsedSources.RemoveAt(firstIndex);

            for (int i = firstIndex; i < m_aCollapsedSources.Count; i++)
            {
                m_aCollapsedSources[i] = m_aCollapsedSources[i].Next(collapsedSource.Count - 1);
            }
        }

        /// <summary>
        /// Finds the visible slot of a target by its Rsn and expands any collapsed region that
        /// hides it. It then scrolls the slot into view when needed and selects it. The variable i
        /// walks visible slots and nSignalIndex walks underlying signal indexes, and both advance
        /// together.
        /// </summary>
        private void ScrollToTarget(ulong uTargetRsn)
        {
            Signal oTargetSignal = null;
            var nIndex = 0;
            var bFound = false;
            int i, j, nSignalIndex = 0;

            for (i = 0; i < m_oView.TargetCount; i++)
            {
                nIndex = m_aCollapsedTargets.BinarySearch(new SignalRegion(i, 0));
                if (nIndex >= 0)
                {
                    // Inside a collapsed region, one slot covers Count signals, so the inner loop
                    // steps through the underlying indexes.
                    for (j = 0; j < m_aCollapsedTargets[nIndex].Count; j++)
                    {
                        oTargetSignal = m_oView.GetTarget(nSignalIndex);
                        if (oTargetSignal != null && oTargetSignal.Rsn == uTargetRsn)
                        {
                            RemoveCollapsedTargets(i);
                            // After the region is expanded, its members sit in consecutive slots,
                            // so the found signal is at header slot plus j.
                            i += j;
                            bFound = true;
                            break;
                        }
                        nSignalIndex++;
                    }
                }
                else
                {
                    oTargetSignal = m_oView.GetTarget(nSignalIndex);
                    if (oTargetSignal != null && oTargetSignal.Rsn == uTargetRsn)
                    {
                        bFound = true;
                    }
                    else
                    {
                        // nSignalIndex is left unchanged on a match because the loop breaks before
                        // the next increment.
                        nSignalIndex++;
                    }
                }

                if (bFound) break;
            }
            if (!bFound) i = -1;

            if (i >= 0)
            {
                if (!IsTargetVisible(i))
                {
                    // This assumes one slot is one SIZE_Xpoint of scroll value. That holds while
                    // scrollX.Maximum equals the matrix width, as the Matrix setter arranges.
                    scrollX.Value = i * SIZE_Xpoint;
                }
                SingleSelectTargetSlot(i);
                panelMatrix.Invalidate(false);
                panelTargets.Invalidate(false);
            }
        }

        /// <summary>
        /// This is the source counterpart of ScrollToTarget. It expands a hiding region, scrolls if
        /// the slot is not fully visible, and selects the slot.
        /// </summary>
        private void ScrollToSource(ulong uSourceRsn)
        {
            var nIndex = 0;
            Signal oSourceSignal = null;
            var nSignalIndex = 0;
            var bFound = false;
            int i;

            for (i = 0; i < m_oView.SourceCount; i++)
            {
                nIndex = m_aCollapsedSources.BinarySearch(new SignalRegion(i, 0));
                if (nIndex >= 0)
                {
                    for (int j = 0; j < m_aCollapsedSources[nIndex].Count; j++)
                    {
                        oSourceSignal = m_oView.GetSource(nSignalIndex);
                        if (oSourceSignal != null && oSourceSignal.Rsn == uSourceRsn)
                        {
                            RemoveCollapsedSources(i);
                            i += j;
                            bFound = true;
                            break;
                        }
                        nSignalIndex++;
                    }
                }
                else
                {
                    oSourceSignal = m_oView.GetSource(nSignalIndex);
                    if (oSourceSignal != null && oSourceSignal.Rsn == uSourceRsn)
                    {
                        bFound = true;
                    }
                    else
                    {
                        nSignalIndex++;
                    }
                }

                if (bFound) break;
            }
            if (!bFound) i = -1;

            if (i >= 0)
            {
                if (!IsSourceVisible(i))
                {
                    scrollY.Value = i * SIZE_Xpoint;
                }
                SingleSelectSourceSlot(i);
                panelMatrix.Invalidate(false);
                panelSources.Invalidate(false);
            }
        }

        bool IsTargetVisible(int nSlot)
        {
            Point ptScroll = GetScrollPosition();
            int nStart = -ptScroll.X;
            int nEnd = nStart + panelTargets.Width;
            nSlot *= SIZE_Xpoint;
            return nSlot >= nStart && nSlot + SIZE_Xpoint <= nEnd;
        }

        bool IsSourceVisible(int nSlot)
        {
            Point ptScroll = GetScrollPosition();
            int nStart = -ptScroll.Y;
            int nEnd = nStart + panelSources.Height;
            nSlot *= SIZE_Xpoint;
            return nSlot >= nStart && nSlot + SIZE_Xpoint <= nEnd;
        }

        private void childpanel_MouseLeave(object sender, EventArgs e)
        {
            timerMouseLeave.Stop();
            timerMouseLeave.Start();
        }

        /// <summary>
        /// The timer delay checks whether the cursor really left the control, instead of only
        /// moving between child panels, before the highlight is cleared.
        /// </summary>
        private void timerMouseLeave_Tick(object sender, EventArgs e)
        {
            try
            {
                timerMouseLeave.Stop();
                Point pt = PointToClient(Cursor.Position);
                if (!ClientRectangle.Contains(pt))
                {
                    RemoveHighlighting();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void panelTargets_MouseClick(object sender, MouseEventArgs e)
        {
            if (m_oView != null)
            {
                var xScaled = ViewToDocumentX(e.X);
                var nSlot = xScaled / SIZE_Xpoint;
                var nTarget = GetTargetAt(nSlot);
                if (e.Button == MouseButtons.Left)
                {
                    // A negative index marks a collapsed family header, and clicking it expands
                    // the family again.
                    if (nTarget < 0)
                    {
                        RemoveCollapsedTargets(nSlot);
                    }
                    else
                    {
                        Signal oSignal = m_oView.GetTarget(nTarget);
                        if (oSignal != null && oSignal.HasFamily && e.Y < FamilyRectHeight)
                        {
                            // Clicking the family strip above a header collapses the whole family
                            // run. The region is keyed at its first slot, so nSizeBefore is
                            // subtracted from the clicked slot.
                            var nSizeBefore = 0;
                            var nSize = GetFamilyRegion_Target(nTarget, ref nSizeBefore);
                            if (nSize > 0)
                            {
                                AddCollapsedTargets(nSlot - nSizeBefore, nSize);
                            }
                        }
                        else if ((ModifierKeys & Keys.Control) != 0
                                && m_aSelectedTargetSlots.Any())
                        {
                            //
                            // Range select
                            //
                            if (m_nFirstShiftSelectedSlot < 0)
                            {
                                m_nFirstShiftSelectedSlot = m_aSelectedTargetSlots.Last();
                            }
                            var nPriorSlot = m_nFirstShiftSelectedSlot;

                            var min = Math.Min(nSlot, nPriorSlot);
                            var max = Math.Max(nSlot, nPriorSlot);
                            var range = Enumerable.Range(min, max - min + 1);
                            // The range is reversed when selecting leftward so that the clicked
                            // slot ends up last, in line with the order the user moved in.
                            if (nSlot < nPriorSlot)
                            {
                                range = range.Reverse();
                            }

                            // Ctrl+Shift adds the range to the selection, while Ctrl alone
                            // replaces it. Duplicates can build up, and later queries use Distinct
                            // to handle them.
                            if ((ModifierKeys & Keys.Shift) == 0)
                            {
                                m_aSelectedTargetSlots.Clear();
                            }

                            m_aSelectedTargetSlots.AddRange(range);
                        }
                        else if ((ModifierKeys & Keys.Shift) != 0)
                        {
                            if (IsTargetSlotSelected(nSlot))
                            {
                                m_aSelectedTargetSlots.Remove(nSlot);
                            }
                            else
                            {
                                m_aSelectedTargetSlots.Add(nSlot);
                            }
                            // A Shift toggle or a plain click resets the range anchor, so the next
                            // Ctrl click anchors on the newest selection.
                            m_nFirstShiftSelectedSlot = -1;
                        }
                        else
                        {
                            SingleSelectTargetSlot(nSlot);
                            m_nFirstShiftSelectedSlot = -1;
                        }
                    }
                    panelTargets.Invalidate(false);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    bool lockNeeded = false, unlockNeeded = false;
                    m_targetsToLock = new List<Signal>();
                    m_targetsToUnlock = new List<Signal>();

                    if (IsTargetSlotSelected(nSlot))
                    {
                        var selectedTargets = m_aSelectedTargetSlots
                        .Distinct()
                        .Select(slot => GetTargetAt(slot));

                        foreach (var target in selectedTargets)
                        {
                            if (target >= 0)
                            {
                                var oSignal = m_oView.GetTarget(target);
                                if (oSignal != null)
                                {
                                    if (oSignal.IsLockedTarget) m_targetsToUnlock.Add(oSignal);
                                    else m_targetsToLock.Add(oSignal);
                                }
                            }
                        }

                        if (m_targetsToLock.Count > 0)
                            lockNeeded = true;

                        if (m_targetsToUnlock.Count > 0)
                            unlockNeeded = true;
                    }
                    else
                    {
                        // Cache targets that could be needed for lock or unlock operation from menu
                        Signal oSignal = m_oView.GetTarget(nTarget);
                        if (oSignal != null)
                        {
                            if (oSignal.IsLockedTarget)
                            {
                                m_targetsToUnlock.Add(oSignal);
                                unlockNeeded = true;
                            }
                            else
                            {
                                m_targetsToLock.Add(oSignal);
                                lockNeeded = true;
                            }
                        }
                    }

                    ResetMasterLockMenuitem(lockNeeded, unlockNeeded);
                    // The menu Tag records which panel opened it. Targets store 0x8000 plus the X
                    // position, and sources store plain Y. FamilyMenuItem_Click decodes it by
                    // checking whether the value is above 0x8000.
                    contextMenuStripFamilies.Tag = 0x8000 + e.X;
                    contextMenuStripFamilies.Show(panelTargets.PointToScreen(e.Location));
                }


                panelMatrix.Invalidate(true);
            }
        }

        private void panelSources_MouseClick(object sender, MouseEventArgs e)
        {
            if (m_oView != null)
            {
                if (e.Button == MouseButtons.Left)
                {
                    var yScaled = ViewToDocumentY(e.Y);
                    var nSlot = yScaled / SIZE_Xpoint;
                    var nSource = GetSourceAt(nSlot);
                    if (nSource < 0)
                    {
                        RemoveCollapsedSources(nSlot);
                    }
                    else
                    {
                        Signal oSignal = m_oView.GetSource(nSource);
                        if (oSignal != null && oSignal.HasFamily && e.X < FamilyRectHeight)
                        {
                            var nSizeBefore = 0;
                            var nSize = GetFamilyRegion_Source(nSource, ref nSizeBefore);
                            if (nSize > 0)
                            {
                                AddCollapsedSources(nSlot - nSizeBefore, nSize);
                            }
                        }
                        else
                        {
                            SingleSelectSourceSlot(nSlot);
                        }
                    }
                    panelSources.Invalidate(false);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    ResetMasterLockMenuitem(false, false);
                    contextMenuStripFamilies.Tag = e.Y;
                    contextMenuStripFamilies.Show(panelSources.PointToScreen(e.Location));
                }
                panelMatrix.Invalidate(true);
            }
        }

        private void buttonExpandTargets_Click(object sender, EventArgs e)
        {
            // clear the list of collapsed targets.
            m_aCollapsedTargets.Clear();
            panelTargets.Invalidate(false);
            panelMatrix.Invalidate(false);
        }

        private void buttonCollapseTargets_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < m_oView.TargetCount; i++)
            {
                var nTargetIndex = GetTargetAt(i);
                var nBeforeLen = 0;
                if (nTargetIndex >= 0 && GetTargetFamily(nTargetIndex) != 0)
                {
                    var nFamilyLen = GetFamilyRegion_Target(nTargetIndex, ref nBeforeLen);
                    if (nFamilyLen > 0)
                    {
                        AddCollapsedTargets(i - nBeforeLen, nFamilyLen);
                    }
                }
            }

            panelTargets.Invalidate(false);
            panelMatrix.Invalidate(false);
        }

        private void buttonExpandSources_Click(object sender, EventArgs e)
        {
            // clear the list of collapsed sources.
            m_aCollapsedSources.Clear();
            panelSources.Invalidate(false);
            panelMatrix.Invalidate(false);
        }

        private void buttonCollapseSources_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < m_oView.SourceCount; i++)
            {
                var nSourceIndex = GetSourceAt(i);
                var nBeforeLen = 0;
                if (nSourceIndex >= 0 && GetSourceFamily(nSourceIndex) != 0)
                {
                    var nFamilyLen = GetFamilyRegion_Source(nSourceIndex, ref nBeforeLen);
                    if (nFamilyLen > 0)
                    {
                        AddCollapsedSources(i - nBeforeLen, nFamilyLen);
                    }
                }
            }

            panelSources.Invalidate(false);
            panelMatrix.Invalidate(false);
        }

        private void panelTargets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && m_oView != null)
            {
                var xScaled = ViewToDocumentX(e.X);
                var nSlot = xScaled / SIZE_Xpoint;
                var nTarget = GetTargetAt(nSlot);
                if (nTarget >= 0)
                {
                    var oSignal = m_oView.GetTarget(nTarget);
                    if ((oSignal != null) && (e.Y > FamilyRectHeight))
                    {
                        ScrollToSource(oSignal.SourceEffective);
                    }
                }
                panelMatrix.Invalidate(false);
            }
        }

        /// <summary>
        /// Runs a wrap-around search over target labels. When m_nFoundTarget is negative, the Find
        /// dialog is shown first and the search starts at the selection. Otherwise it continues
        /// after the previous hit. Cancelling the dialog leaves the previous search state as it
        /// was.
        /// </summary>
        private void FindNextTarget()
        {
            bool bFind = true;
            int nIndex;

            if (m_nFoundTarget < 0)
            {
                using (var dlg = new Dialog_Find(m_sFindTarget))
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        m_bFindSource = false;
                        m_sFindTarget = dlg.FindString;
                        // This converts the first selected slot to a signal index. A collapsed
                        // header gives a negative value, and the loop below then starts below
                        // zero.
                        m_nFoundTarget = m_aSelectedTargetSlots.Any()
                            ? GetTargetAt(m_aSelectedTargetSlots.First())
                            : 0;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                m_nFoundTarget++;
            }

            // The loop walks underlying indexes, not slots, so members of collapsed families are
            // searched as well. ScrollToTarget expands their region when one of them is found.
            for (nIndex = m_nFoundTarget; nIndex < m_oView.TargetCount; nIndex++)
            {
                Signal oTarget = m_oView.GetTarget(nIndex);
                if (oTarget != null)
                {
                    var strTarget = GetSignalLabel(oTarget);
                    if (strTarget.IndexOf(m_sFindTarget, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        ScrollToTarget(oTarget.Rsn);
                        m_nFoundTarget = nIndex;
                        bFind = false;
                        break;
                    }
                }
            }
            if (!bFind)
                return;

            // The second pass wraps from index 0 up to the starting point. If neither pass finds
            // anything, m_nFoundTarget stays at the incremented value.
            for (nIndex = 0; nIndex < m_nFoundTarget; nIndex++)
            {
                Signal oTarget = m_oView.GetTarget(nIndex);
                if (oTarget != null)
                {
                    var strTarget = GetSignalLabel(oTarget);
                    if (strTarget.IndexOf(m_sFindTarget, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        ScrollToTarget(oTarget.Rsn);
                        m_nFoundTarget = nIndex;
                        return;
                    }
                }
            }
        }

        string m_sFindTarget = string.Empty;
        string m_sFindSource = string.Empty;

        int m_nFoundTarget = -1;
        int m_nFoundSource = -1;

        bool m_bReadOnly = true;

        /// <summary>
        /// This is the source counterpart of FindNextTarget. When a source slot is selected, the
        /// first search starts at that slot's signal.
        /// </summary>
        private void FindNextSource()
        {
            bool bFind = true;
            int nIndex;

            if (m_nFoundSource < 0)
            {
                using (var dlg = new Dialog_Find(m_sFindSource))
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        m_bFindSource = true;
                        m_sFindSource = dlg.FindString;
                        if (m_nSelectedSourceSlot >= 0)
                        {
                            m_nFoundSource = GetSourceAt(m_nSelectedSourceSlot);
                        }
                        else
                        {
                            m_nFoundSource = 0;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                m_nFoundSource++;
            }

            for (nIndex = m_nFoundSource; nIndex < m_oView.SourceCount; nIndex++)
            {
                Signal oSource = m_oView.GetSource(nIndex);
                if (oSource != null)
                {
                    var strSource = GetSignalLabel(oSource);
                    if (strSource.IndexOf(m_sFindSource, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        ScrollToSource(oSource.Rsn);
                        m_nFoundSource = nIndex;
                        bFind = false;
                        break;
                    }
                }
            }
            if (!bFind)
                return;

            for (nIndex = 0; nIndex < m_nFoundSource; nIndex++)
            {
                Signal oSource = m_oView.GetSource(nIndex);
                if (oSource != null)
                {
                    var strSource = GetSignalLabel(oSource);
                    if (strSource.IndexOf(m_sFindSource, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        ScrollToSource(oSource.Rsn);
                        m_nFoundSource = nIndex;
                        return;
                    }
                }
            }
        }

        private void buttonFindTarget_Click(object sender, EventArgs e)
        {
            // reset this to always search from the beginning.
            m_nFoundTarget = -1;
            FindNextTarget();
        }

        private void buttonFindSource_Click(object sender, EventArgs e)
        {
            // reset this to always search from the beginning.
            m_nFoundSource = -1;
            FindNextSource();
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
            contextMenuStripOptions.Show(this.PointToScreen(new Point(buttonOptions.Left + 1, buttonOptions.Bottom + 2)));
        }

        private void LockMenuItem_Click(object sender, EventArgs e)
        {
            if (m_targetsToLock == null || m_targetsToLock.Count <= 0) return;

            var messages = m_targetsToLock
            .Select(target => new { target, rsn = target.Rsn })
            .Select(a => (Message)new TargetLockMessage(a.rsn, "lock"));

            if (_panelContext != null)
                _panelContext.RaiseDispatchRemoteMessage(Wrapper, messages);
        }

        private void UnlockMenuItem_Click(object sender, EventArgs e)
        {
            if (m_targetsToUnlock == null || m_targetsToUnlock.Count <= 0) return;

            var messages = m_targetsToUnlock
            .Select(target => new { target, rsn = target.Rsn })
            .Select(a => (Message)new TargetLockMessage(a.rsn, "unlock"));

            if (_panelContext != null)
                _panelContext.RaiseDispatchRemoteMessage(Wrapper, messages);
        }

        private void FamilyMenuItem_Click(object sender, EventArgs e)
        {
            var oMenuItem = sender as ToolStripMenuItem;
            if (oMenuItem == null
                || oMenuItem.OwnerItem == null
                || oMenuItem.OwnerItem.Owner == null
            )
                return;

            var family = oMenuItem.Tag as SignalFamily;

            if (family == null) return;

            // A Tag above 0x8000 came from the targets panel. This relies on source Y positions
            // staying below 0x8000 and on target X being at least 1.
            bool isTargetsPanel = (int)oMenuItem.OwnerItem.Owner.Tag > 0x8000;

            if (isTargetsPanel)
            {
                var xScaled = ViewToDocumentX((int)oMenuItem.OwnerItem.Owner.Tag - 0x8000);
                var nFoundSlot = FindNextFamilyTarget(xScaled / SIZE_Xpoint, family.Rsn);
                // Zero acts as the "not found" result of FindNextFamilyTarget, so a signal whose
                // Rsn is 0 could never be jumped to.
                if (nFoundSlot != 0)
                {
                    ScrollToTarget(nFoundSlot);
                }
            }
            else
            {
                var yScaled = ViewToDocumentY((int)oMenuItem.OwnerItem.Owner.Tag);
                var nFoundSlot = FindNextFamilySource(yScaled / SIZE_Xpoint, family.Rsn);
                if (nFoundSlot != 0)
                {
                    ScrollToSource(nFoundSlot);
                }
            }
        }

        /// <summary>
        /// Searches forward from the signal under the click for the first member of the family.
        /// When it reaches the last index it wraps to 0 and continues up to the start index, so
        /// each index is checked once.
        /// </summary>
        private ulong FindNextFamilyTarget(int nStartSlot, ulong uFamily)
        {
            var nStartIndex = GetTargetAt(nStartSlot);
            var nCount = m_oView.TargetCount;

            var i = nStartIndex;
            while (i < nCount)
            {
                var oSignal = m_oView.GetTarget(i);
                if (oSignal != null && oSignal.FamilyRsn == uFamily)
                {
                    return oSignal.Rsn;
                }
                // Wrapping works by setting nCount to the start index, which ends the loop just
                // before the search returns to where it began.
                if (i == m_oView.TargetCount - 1)
                {
                    i = 0;
                    nCount = nStartIndex;
                }
                else
                {
                    i++;
                }
            }

            return 0;
        }

        /// <summary>
        /// This is the source counterpart of FindNextFamilyTarget. It wraps the same way and
        /// returns 0 when no signal matches.
        /// </summary>
        private ulong FindNextFamilySource(int nStartSlot, ulong uFamily)
        {
            var nStartIndex = GetSourceAt(nStartSlot);
            var nCount = m_oView.SourceCount;

            var i = nStartIndex;
            while (i < nCount)
            {
                Signal oSignal = m_oView.GetSource(i);
                if (oSignal != null && oSignal.FamilyRsn == uFamily)
                {
                    return oSignal.Rsn;
                }
                if (i == m_oView.SourceCount - 1)
                {
                    i = 0;
                    nCount = nStartIndex;
                }
                else
                {
                    i++;
                }
            }

            return 0;
        }

        private void BlinkMatrixLock()
        {
            m_nMatrixLockBlink = 0;
            timerBlinkMatrixLock.Stop();
            timerBlinkMatrixLock.Start();
        }

        /// <summary>
        /// Label definitions come from the kernel. When it has none, a fixed default set is used.
        /// Each menu item's Tag holds its label index for the click handler.
        /// </summary>
        private void CreateSignalLabelToolStripMenuItems()
        {
            var action = new Action<int, string>((labelIndex, labelText) =>
             {
                 var tsmi = new ToolStripMenuItem
                 {
                     Size = new System.Drawing.Size(213, 22),
                     Text = string.Format("{0} - {1}", labelIndex, labelText),
                     Tag = labelIndex
                 };
                 tsmi.Click += signalLabelToolStripMenuItem_Click;
                 m_aSignalLabelMenuItems.Add(labelIndex, tsmi);
                 contextMenuStripOptions.Items.Add(tsmi);
             });

            contextMenuStripOptions.Items.Add(labelsToolStripMenuItem);
            var labelDefinitions = Kernel.Instance.Labels;
            if (labelDefinitions.Any())
            {
                foreach (var label in labelDefinitions)
                {
                    action(label.LabelIndex, label.Text);
                }
            }
            else
            {
                var defaultNames = new Dictionary<int, string>();
                defaultNames.Add(0, "Identifier");
                defaultNames.Add(1, "Primary");
                defaultNames.Add(2, "Secondary");
                defaultNames.Add(3, "Vision mixer");
                defaultNames.Add(5, "Protocol");
                defaultNames.Add(8, "Extern");
                foreach (var defaultName in defaultNames)
                {
                    action(defaultName.Key, defaultName.Value);
                }
            }
            contextMenuStripOptions.Items.AddRange(new ToolStripItem[]
                { toolStripMenuItem1, specialLabelColorToolStripMenuItem });
        }

        private void CheckSignalLabelToolStripMenuItems()
        {
            foreach (int i in m_aSignalLabelMenuItems.Keys)
            {
                m_aSignalLabelMenuItems[i].Checked = i == ViewLabelIndex;
            }
        }

        private void signalLabelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tsmi = sender as ToolStripMenuItem;
            if (tsmi != null)
            {
                var labelIndex = tsmi.Tag as int?;
                if (labelIndex != null)
                {
                    ViewLabelIndex = labelIndex.Value;
                    UserSettings.Instance.ViewLabelIndex = labelIndex.Value;
                    CheckSignalLabelToolStripMenuItems();
                    panelTargets.Invalidate(false);
                    panelSources.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Odd ticks hide the lock image and even ticks show it. After eight ticks the timer stops
        /// on an even tick, so the locked image stays visible.
        /// </summary>
        private void timerBlinkMatrixLock_Tick(object sender, EventArgs e)
        {
            m_nMatrixLockBlink++;
            if ((m_nMatrixLockBlink & 1) != 0)
            {
                touchButtonMatrixLock.Image = null;
            }
            else
            {
                touchButtonMatrixLock.Image = Images.MatrixLocked;
            }
            if (m_nMatrixLockBlink == Matrix_Lock_Blink_Times)
            {
                timerBlinkMatrixLock.Stop();
            }
        }

        /// <summary>
        /// Any blink in progress is stopped and the image is set directly, so a blink cannot leave
        /// the button in the wrong state.
        /// </summary>
        private void touchButtonMatrixLock_Click(object sender, EventArgs e)
        {
            m_bReadOnly = !m_bReadOnly;
            timerBlinkMatrixLock.Stop();
            touchButtonMatrixLock.Image = m_bReadOnly ? Images.MatrixLocked : Images.MatrixUnlocked;
        }

        private void contextMenuStripOptions_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            specialLabelColorToolStripMenuItem.Checked = UserSettings.Instance.ViewSpecialLabelColor;
        }

        private void specialLabelColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var settings = UserSettings.Instance;
            settings.ViewSpecialLabelColor = !settings.ViewSpecialLabelColor;
            panelTargets.Invalidate();
            panelSources.Invalidate();
        }

        /// <summary>
        /// Converts a panel pixel to a document pixel by removing the scroll offset and the scale.
        /// The 0.5 rounds to the nearest value for positive results.
        /// </summary>
        private int ViewToDocumentX(int nX)
        {
            return (int) ((nX - ScrollPositionX)/m_sizeScale.Width + 0.5);
        }

        private int ViewToDocumentY(int nY)
        {
            return (int) ((nY - ScrollPositionY) / m_sizeScale.Height + 0.5);
        }

        private int DocumentToViewX(int nX)
        {
            return (int) (nX*m_sizeScale.Width + ScrollPositionX + 0.5);
        }

        private int DocumentToViewY(int nY)
        {
            return (int) (nY*m_sizeScale.Height + ScrollPositionY + 0.5);
        }

        private Rectangle DocumentToView_Sources(Rectangle rcRect)
        {
            return new Rectangle(
                rcRect.X,
                DocumentToViewY(rcRect.Y),
                rcRect.Width,
                (int) (rcRect.Height*m_sizeScale.Height + 0.5));
        }

        private Rectangle DocumentToView_Targets(Rectangle rcRect)
        {
            return new Rectangle(
                DocumentToViewX(rcRect.X),
                rcRect.Y,
                (int) (rcRect.Width*m_sizeScale.Width + 0.5),
                rcRect.Height);
        }
        #endregion Private control event handling

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Clearing Matrix unhooks the view's Refresh event before the control goes away.
            if (disposing)
            {
                this.Matrix = null;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private Font m_fntSignals = new Font(FontFamily.GenericSansSerif, 9);

        private SizeF m_sizeScale = new SizeF(1.0f, 1.0f);

        private List<SignalRegion> m_aCollapsedTargets = new List<SignalRegion>();
        private List<SignalRegion> m_aCollapsedSources = new List<SignalRegion>();

        /// <summary>
        /// Describes a collapsed run of signals as Start, its visible header slot, and Count, the
        /// number of signals folded into that slot. Equality, hashing and ordering all use Start
        /// alone, so two regions at the same slot count as duplicates.
        /// </summary>
        private struct SignalRegion : IComparable<SignalRegion>
        {
            public readonly int Start;
            public readonly int Count;

            public SignalRegion(int nStart, int nCount)
            {
                Start = nStart;
                Count = nCount;
            }

            public SignalRegion Previous(int nSlots)
            {
                return new SignalRegion(Start - nSlots, Count);
            }

            public SignalRegion Next(int nSlots)
            {
                return new SignalRegion(Start + nSlots, Count);
            }

            public override bool Equals(object obj)
            {
                return obj is SignalRegion && ((SignalRegion)obj).Start == Start;
            }

            public override int GetHashCode()
            {
                return Start;
            }

            public override string ToString()
            {
                return string.Format("SignalRegion: {0}, {1}", Start, Count);
            }

            public int CompareTo(SignalRegion other)
            {
                // Subtraction is enough here because slot numbers stay small. With values near int
                // limits it could overflow and give the wrong sign.
                return Start - other.Start;
            }
        }

        #region Designer generated Code

        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private CanvasPanel panelTargets;
        private CanvasPanel panelSources;
        private CanvasPanel panelMatrix;
        private SplitContainer splitContainer3;
        private HScrollBar scrollX;
        private VScrollBar scrollY;
        private System.Windows.Forms.Timer timerMouseLeave;
        private TouchButton buttonCollapseSources;
        private TouchButton buttonExpandSources;
        private TouchButton buttonCollapseTargets;
        private TouchButton buttonExpandTargets;
        private Button buttonFindTarget;
        private Button buttonFindSource;
        private ToolTip toolTip1;
        private Button buttonOptions;
        private ContextMenuStrip contextMenuStripOptions;
        private ContextMenuStrip contextMenuStripFamilies;
        private TouchButton touchButtonMatrixLock;
        private System.Windows.Forms.Timer timerBlinkMatrixLock;
        private System.Windows.Forms.Timer timerDelayedInvalidate;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem specialLabelColorToolStripMenuItem;
        private ToolStripMenuItem labelsToolStripMenuItem;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.buttonFindSource = new System.Windows.Forms.Button();
            this.buttonFindTarget = new System.Windows.Forms.Button();
            this.panelTargets = new vsmPanel.Lib.Controls.Forms.CanvasPanel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.panelSources = new vsmPanel.Lib.Controls.Forms.CanvasPanel();
            this.panelMatrix = new vsmPanel.Lib.Controls.Forms.CanvasPanel();
            this.scrollX = new System.Windows.Forms.HScrollBar();
            this.scrollY = new System.Windows.Forms.VScrollBar();
            this.timerMouseLeave = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStripOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.labelsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.specialLabelColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripFamilies = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.timerBlinkMatrixLock = new System.Windows.Forms.Timer(this.components);
            this.timerDelayedInvalidate = new System.Windows.Forms.Timer(this.components);
            this.touchButtonMatrixLock = new TouchButton();
            this.buttonCollapseSources = new TouchButton();
            this.buttonExpandSources = new TouchButton();
            this.buttonCollapseTargets = new TouchButton();
            this.buttonExpandTargets = new TouchButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.panelMatrix.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer1.Panel1MinSize = 100;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(429, 316);
            this.splitContainer1.SplitterDistance = 100;
            this.splitContainer1.SplitterWidth = 2;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            this.splitContainer1.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            // 
            // splitContainer3
            // 
            this.splitContainer3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.IsSplitterFixed = true;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.touchButtonMatrixLock);
            this.splitContainer3.Panel1.Controls.Add(this.buttonOptions);
            this.splitContainer3.Panel1.Controls.Add(this.buttonFindSource);
            this.splitContainer3.Panel1.Controls.Add(this.buttonFindTarget);
            this.splitContainer3.Panel1.Controls.Add(this.buttonCollapseSources);
            this.splitContainer3.Panel1.Controls.Add(this.buttonExpandSources);
            this.splitContainer3.Panel1.Controls.Add(this.buttonCollapseTargets);
            this.splitContainer3.Panel1.Controls.Add(this.buttonExpandTargets);
            this.splitContainer3.Panel1.MouseEnter += new System.EventHandler(this.splitContainer3_Panel1_MouseEnter);
            this.splitContainer3.Panel1.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.panelTargets);
            this.splitContainer3.Size = new System.Drawing.Size(429, 100);
            this.splitContainer3.SplitterDistance = 100;
            this.splitContainer3.SplitterWidth = 2;
            this.splitContainer3.TabIndex = 1;
            this.splitContainer3.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            // 
            // buttonOptions
            // 
            this.buttonOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOptions.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonOptions.Image = global::vsmPanel.Presentation.WindowsForms.Images.Options;
            this.buttonOptions.Location = new System.Drawing.Point(12, 12);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(26, 20);
            this.buttonOptions.TabIndex = 6;
            this.toolTip1.SetToolTip(this.buttonOptions, "Options");
            this.buttonOptions.UseVisualStyleBackColor = true;
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            // 
            // buttonFindSource
            // 
            this.buttonFindSource.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonFindSource.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonFindSource.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonFindSource.Image = global::vsmPanel.Presentation.WindowsForms.Images.FindDown;
            this.buttonFindSource.Location = new System.Drawing.Point(12, 49);
            this.buttonFindSource.Name = "buttonFindSource";
            this.buttonFindSource.Size = new System.Drawing.Size(21, 28);
            this.buttonFindSource.TabIndex = 5;
            this.toolTip1.SetToolTip(this.buttonFindSource, "Find Source (Ctrl+S)");
            this.buttonFindSource.UseVisualStyleBackColor = true;
            this.buttonFindSource.Click += new System.EventHandler(this.buttonFindSource_Click);
            // 
            // buttonFindTarget
            // 
            this.buttonFindTarget.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonFindTarget.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonFindTarget.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonFindTarget.Image = global::vsmPanel.Presentation.WindowsForms.Images.FindRight;
            this.buttonFindTarget.Location = new System.Drawing.Point(49, 12);
            this.buttonFindTarget.Name = "buttonFindTarget";
            this.buttonFindTarget.Size = new System.Drawing.Size(28, 21);
            this.buttonFindTarget.TabIndex = 4;
            this.toolTip1.SetToolTip(this.buttonFindTarget, "Find Target (Ctrl+T)");
            this.buttonFindTarget.UseVisualStyleBackColor = true;
            this.buttonFindTarget.Click += new System.EventHandler(this.buttonFindTarget_Click);
            // 
            // panelTargets
            // 
            this.panelTargets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTargets.Location = new System.Drawing.Point(0, 0);
            this.panelTargets.Name = "panelTargets";
            this.panelTargets.Size = new System.Drawing.Size(325, 98);
            this.panelTargets.TabIndex = 0;
            this.panelTargets.Paint += new System.Windows.Forms.PaintEventHandler(this.panelTargets_Paint);
            this.panelTargets.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelTargets_MouseClick);
            this.panelTargets.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.panelTargets_MouseDoubleClick);
            this.panelTargets.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            this.panelTargets.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelTargets_MouseMove);
            // 
            // splitContainer2
            // 
            this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.panelSources);
            this.splitContainer2.Panel1MinSize = 100;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.panelMatrix);
            this.splitContainer2.Size = new System.Drawing.Size(429, 214);
            this.splitContainer2.SplitterDistance = 100;
            this.splitContainer2.SplitterWidth = 2;
            this.splitContainer2.TabIndex = 0;
            this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer2_SplitterMoved);
            this.splitContainer2.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            // 
            // panelSources
            // 
            this.panelSources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSources.Location = new System.Drawing.Point(0, 0);
            this.panelSources.Name = "panelSources";
            this.panelSources.Size = new System.Drawing.Size(98, 212);
            this.panelSources.TabIndex = 0;
            this.panelSources.Paint += new System.Windows.Forms.PaintEventHandler(this.panelSources_Paint);
            this.panelSources.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelSources_MouseClick);
            this.panelSources.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            this.panelSources.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelSources_MouseMove);
            // 
            // panelMatrix
            // 
            this.panelMatrix.Controls.Add(this.scrollX);
            this.panelMatrix.Controls.Add(this.scrollY);
            this.panelMatrix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMatrix.Location = new System.Drawing.Point(0, 0);
            this.panelMatrix.Name = "panelMatrix";
            this.panelMatrix.Size = new System.Drawing.Size(325, 212);
            this.panelMatrix.TabIndex = 0;
            this.panelMatrix.Paint += new System.Windows.Forms.PaintEventHandler(this.panelMatrix_Paint_Original);
            this.panelMatrix.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelMatrix_MouseClick);
            this.panelMatrix.MouseLeave += new System.EventHandler(this.childpanel_MouseLeave);
            this.panelMatrix.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelMatrix_MouseMove);
            this.panelMatrix.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelMatrix_MouseUp);
            // 
            // scrollX
            // 
            this.scrollX.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.scrollX.Location = new System.Drawing.Point(-1, 195);
            this.scrollX.Maximum = 1000;
            this.scrollX.Name = "scrollX";
            this.scrollX.Size = new System.Drawing.Size(309, 17);
            this.scrollX.TabIndex = 1;
            this.scrollX.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollX_Scroll);
            // 
            // scrollY
            // 
            this.scrollY.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.scrollY.Location = new System.Drawing.Point(308, -1);
            this.scrollY.Maximum = 1000;
            this.scrollY.Name = "scrollY";
            this.scrollY.Size = new System.Drawing.Size(17, 196);
            this.scrollY.TabIndex = 0;
            this.scrollY.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollY_Scroll);
            // 
            // timerMouseLeave
            // 
            this.timerMouseLeave.Interval = 50;
            this.timerMouseLeave.Tick += new System.EventHandler(this.timerMouseLeave_Tick);
            // 
            // contextMenuStripOptions
            // 
            this.contextMenuStripOptions.Name = "contextMenuStripOptions";
            this.contextMenuStripOptions.Size = new System.Drawing.Size(61, 4);
            this.contextMenuStripOptions.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripOptions_Opening);
            // 
            // labelsToolStripMenuItem
            // 
            this.labelsToolStripMenuItem.Enabled = false;
            this.labelsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.labelsToolStripMenuItem.Name = "labelsToolStripMenuItem";
            this.labelsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.labelsToolStripMenuItem.Text = "Labels";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(210, 6);
            // 
            // specialLabelColorToolStripMenuItem
            // 
            this.specialLabelColorToolStripMenuItem.Name = "specialLabelColorToolStripMenuItem";
            this.specialLabelColorToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.specialLabelColorToolStripMenuItem.Text = "Use special color for labels";
            this.specialLabelColorToolStripMenuItem.Click += new System.EventHandler(this.specialLabelColorToolStripMenuItem_Click);
            // 
            // contextMenuStripFamilies
            // 
            this.contextMenuStripFamilies.Name = "contextMenuStripFamilies";
            this.contextMenuStripFamilies.Size = new System.Drawing.Size(61, 4);
            // 
            // timerBlinkMatrixLock
            // 
            this.timerBlinkMatrixLock.Interval = 200;
            this.timerBlinkMatrixLock.Tick += new System.EventHandler(this.timerBlinkMatrixLock_Tick);
            // 
            // timerDelayedInvalidate
            // 
            this.timerDelayedInvalidate.Tick += new System.EventHandler(this.timerDelayedInvalidate_Tick);
            // 
            // touchButtonMatrixLock
            // 
            this.touchButtonMatrixLock.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.touchButtonMatrixLock.BackColor = System.Drawing.Color.Transparent;
            this.touchButtonMatrixLock.Image = global::vsmPanel.Presentation.WindowsForms.Images.MatrixLocked;
            this.touchButtonMatrixLock.Location = new System.Drawing.Point(74, 82);
            this.touchButtonMatrixLock.Name = "touchButtonMatrixLock";
            this.touchButtonMatrixLock.Size = new System.Drawing.Size(22, 14);
            this.touchButtonMatrixLock.StretchImage = false;
            this.touchButtonMatrixLock.TabIndex = 7;
            this.toolTip1.SetToolTip(this.touchButtonMatrixLock, "Expand All Source Families");
            this.touchButtonMatrixLock.UseDesign = false;
            this.touchButtonMatrixLock.Click += new System.EventHandler(this.touchButtonMatrixLock_Click);
            // 
            // buttonCollapseSources
            // 
            this.buttonCollapseSources.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonCollapseSources.BackColor = System.Drawing.Color.Transparent;
            this.buttonCollapseSources.Image = global::vsmPanel.Presentation.WindowsForms.Images.Minus;
            this.buttonCollapseSources.Location = new System.Drawing.Point(12, 82);
            this.buttonCollapseSources.Name = "buttonCollapseSources";
            this.buttonCollapseSources.Size = new System.Drawing.Size(22, 14);
            this.buttonCollapseSources.StretchImage = false;
            this.buttonCollapseSources.TabIndex = 3;
            this.toolTip1.SetToolTip(this.buttonCollapseSources, "Collapse All Source Families");
            this.buttonCollapseSources.UseDesign = false;
            this.buttonCollapseSources.Click += new System.EventHandler(this.buttonCollapseSources_Click);
            // 
            // buttonExpandSources
            // 
            this.buttonExpandSources.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonExpandSources.BackColor = System.Drawing.Color.Transparent;
            this.buttonExpandSources.Image = global::vsmPanel.Presentation.WindowsForms.Images.Plus;
            this.buttonExpandSources.Location = new System.Drawing.Point(40, 82);
            this.buttonExpandSources.Name = "buttonExpandSources";
            this.buttonExpandSources.Size = new System.Drawing.Size(22, 14);
            this.buttonExpandSources.StretchImage = false;
            this.buttonExpandSources.TabIndex = 2;
            this.toolTip1.SetToolTip(this.buttonExpandSources, "Expand All Source Families");
            this.buttonExpandSources.UseDesign = false;
            this.buttonExpandSources.Click += new System.EventHandler(this.buttonExpandSources_Click);
            // 
            // buttonCollapseTargets
            // 
            this.buttonCollapseTargets.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCollapseTargets.BackColor = System.Drawing.Color.Transparent;
            this.buttonCollapseTargets.Image = global::vsmPanel.Presentation.WindowsForms.Images.Minus;
            this.buttonCollapseTargets.Location = new System.Drawing.Point(82, 40);
            this.buttonCollapseTargets.Name = "buttonCollapseTargets";
            this.buttonCollapseTargets.Size = new System.Drawing.Size(14, 22);
            this.buttonCollapseTargets.StretchImage = false;
            this.buttonCollapseTargets.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonCollapseTargets, "Collapse All Target Families");
            this.buttonCollapseTargets.UseDesign = false;
            this.buttonCollapseTargets.Click += new System.EventHandler(this.buttonCollapseTargets_Click);
            // 
            // buttonExpandTargets
            // 
            this.buttonExpandTargets.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonExpandTargets.BackColor = System.Drawing.Color.Transparent;
            this.buttonExpandTargets.Image = global::vsmPanel.Presentation.WindowsForms.Images.Plus;
            this.buttonExpandTargets.Location = new System.Drawing.Point(82, 12);
            this.buttonExpandTargets.Name = "buttonExpandTargets";
            this.buttonExpandTargets.Size = new System.Drawing.Size(14, 22);
            this.buttonExpandTargets.StretchImage = false;
            this.buttonExpandTargets.TabIndex = 0;
            this.toolTip1.SetToolTip(this.buttonExpandTargets, "Expand All Target Families");
            this.buttonExpandTargets.UseDesign = false;
            this.buttonExpandTargets.Click += new System.EventHandler(this.buttonExpandTargets_Click);
            // 
            // MatrixViewEx
            // 
            this.Controls.Add(this.splitContainer1);
            this.Name = "MatrixViewEx";
            this.Size = new System.Drawing.Size(429, 316);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.panelMatrix.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
