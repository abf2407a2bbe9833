/*
 * An owner-drawn list box that marks one item with a rounded highlight and a dot, and draws every
 * item's text in a given colour. It keeps its own _selectedIndex, which starts at the value passed
 * to the constructor. OnSelectedIndexChanged updates _selectedIndex and raises the event only when
 * the index actually differs. The highlight colour comes from the background: lightened when the
 * background is dark, darkened otherwise.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using vsmPanel.Presentation.WindowsForms.Extensions;

namespace vsmPanel.Presentation.WindowsForms
{
    /// <summary>
    /// Enumの値の一覧表示を目的としたListBox 
    /// コンストラクタに背景色と選択色、描画サイズ、IndexプロパティにSelectedIndexを
    /// </summary>
    public class EnumSelectorListBox : ListBox
    {
        /// <summary>
        /// Used for both the selection dot and the item text.
        /// </summary>
        private Color _foregroundColor;

        //本来は ObjectCollection.SelectedItems の存在をしったけどすでに実装済みだったので利用しなかった
        private int _selectedIndex;

        /// <summary>
        /// selectedIndex only chooses which item is drawn as marked; it is not applied to
        /// ListBox.SelectedIndex here.
        /// </summary>
        public EnumSelectorListBox(Color backgroundColor, Color foregroundColor, int selectedIndex)
            : base()
        {
            // OwnerDrawFixed sends every item through OnDrawItem at one fixed height.
            DrawMode = DrawMode.OwnerDrawFixed;
            BackColor = backgroundColor;
            BorderStyle = BorderStyle.None;

            _foregroundColor = foregroundColor;
            _selectedIndex = selectedIndex;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            //念のために
            SelectedIndex = SelectedIndex;

            // Painting the background first clears any highlight left over from an earlier draw.
            e.Graphics.FillRectangle(new SolidBrush(BackColor), e.Bounds);

            if(e.Index == _selectedIndex)
            {
                //中央に円を描く
                var selectionRect = e.Bounds;
                // For bounds (0,20,100,15), these lines give a selection rectangle of
                // (1,19,97,15).
                selectionRect.X = selectionRect.X + 1;
                selectionRect.Y = selectionRect.Y - 1;
                selectionRect.Width = selectionRect.Width - 3;

                Color selectionColor;

                if(BackColor.IsDark())
                {
                    selectionColor = BackColor.Lighten(0.65);
                }
                else
                {
                    selectionColor = BackColor.Darken(0.5);
                }

                //滑らかに
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Uses a corner radius of 2.
                e.Graphics.FillRoundedRectangle(new SolidBrush(selectionColor), selectionRect, 2);

                // Draws an 8×8 dot inset 3 pixels from the top-left of the selection rectangle.
                e.Graphics.FillEllipse
                    (
                        new SolidBrush(_foregroundColor)
                        , new Rectangle
                            (
                                new Point(selectionRect.X + 3, selectionRect.Y + 3)
                                , new Size(8, 8)
                            )
                    );
            }

            //数字を描く
            if(e.Index >= 0 && e.Index < Items.Count)
            {
                var text = Items[e.Index].ToString();
                var defaultFont = new Font("Segoe UI", 9);

                // The fixed x of 13 places the text to the right of the dot and ignores
                // e.Bounds.X.
                TextRenderer.DrawText(e.Graphics, text, defaultFont, new Point(13, e.Bounds.Y), _foregroundColor);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // This guard keeps handlers from firing when the index is set to its current value.
            if(SelectedIndex != _selectedIndex)
            {
                _selectedIndex = SelectedIndex;
                
                base.OnSelectedIndexChanged(e);
            }
        }
    }
}
