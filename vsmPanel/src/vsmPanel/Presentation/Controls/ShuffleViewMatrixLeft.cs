/*
 * Adds hover feedback for the left column of the matrix. Two Trigger objects track whether the
 * pointer is over the expand/collapse strip or over the plus icon. Mouse moves give each trigger
 * the result of a hit test, leaving the control clears both, and every Changed event calls
 * InvalidateVisual so the next render reads the new State. Derived classes call RenderLeftLine
 * while rendering to draw one row: highlight, arrow, label and plus icon.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Trigger = vsmPanel.Presentation.Controls.Shuffle.ViewModel.Trigger;

namespace vsmPanel.Presentation.Controls
{
    public abstract class ShuffleViewMatrixLeft : ShuffleViewMatrixMain
    {
        #region Protected Fields

        /// <summary>
        /// Hover state of ExpandCollapseTapRect; RenderLeftLine reads State to decide whether to
        /// paint a highlight behind the arrow.
        /// </summary>
        protected Trigger _triggerExpandCollapse;
        protected Trigger _triggerAdd;

        #endregion Protected Fields

        #region Protected Constructors

        protected ShuffleViewMatrixLeft ( )
        {
            this._triggerExpandCollapse = new Trigger ( );
            this._triggerExpandCollapse.Changed += this._triggerExpandCollapse_Changed;

            this._triggerAdd = new Trigger ( );
            this._triggerAdd.Changed += this._triggerAdd_Changed;
        }

        #endregion Protected Constructors

        #region Private Methods

        private void _triggerAdd_Changed ( object sender , System.EventArgs e )
        {
            InvalidateVisual ( );
        }

        private void _triggerExpandCollapse_Changed ( object sender , System.EventArgs e )
        {
            InvalidateVisual ( );
        }

        #endregion Private Methods

        #region Protected Properties

        /// <summary>
        /// Starts at x = 4 and stops 32 px short of the right edge, so it ends before the plus
        /// icon: with RenderWidth 148 it covers x 4 to 120, while the plus icon starts at 124.
        /// </summary>
        protected Rect ExpandCollapseTapRect => new ( 4, 2, RenderWidth - 20 - 12, 20 );

        protected override double RenderWidth
        {
            get
            {
                // The 48 px added to the first column leave room for the arrow and plus icons;
                // because MaxWidth is assigned here, every read of RenderWidth also caps the
                // control's layout width.
                double ret = FirstColumnWidth + 40 + 8;
                MaxWidth = ret;
                return ret;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        protected override void OnMouseLeave ( MouseEventArgs e )
        {
            base.OnMouseLeave ( e );

            this._triggerExpandCollapse.Strobe ( false );
            this._triggerAdd.Strobe ( false );
        }

        protected override void OnMouseMove ( MouseEventArgs e )
        {
            base.OnMouseMove ( e );

            Point p = e.GetPosition ( this );

            this._triggerExpandCollapse.Strobe ( this.ExpandCollapseTapRect.Contains ( p ) );
            this._triggerAdd.Strobe ( this.InsertIconPlusImageRect.Contains ( p ) );
        }

        protected void RenderLeftLine ( DrawingContext context , bool isExpanded , string label )
        {
            double xTextLeft = 24.0;
            double yTextTopMargin = 4.0;

            // draw label
            FormattedText formattedText = NewFormattedText ( label ,
                                                             DEFAULT_FONT_SIZE ,
                                                             TextAlignment.Left ,
                                                             ActualWidth - 4 - 4 ,
                                                             null );

            // The highlight is painted before the arrow and label so both stay on top of it.
            if ( this._triggerExpandCollapse.State )
            {
                Rect r = this.ExpandCollapseTapRect;
                RenderButtonMouseMove ( context ,
                                        r ,
                                       null ,
                                       null );
            }

            // isExpanded true picks the up arrow and false the down arrow, following the keys of
            // s_arrows.
            context.DrawImage ( s_arrows[isExpanded] , InsertIconArrowImageRect );

            // draw label
            context.DrawText ( formattedText , new Point ( xTextLeft , yTextTopMargin ) );

            if ( this._triggerAdd.State )
            {
                RenderButtonMouseMove ( context ,
                                        InsertIconPlusImageRect ,
                                       null ,
                                       null );
            }
            context.DrawImage ( _plusImageSource , InsertIconPlusImageRect );
        }

        #endregion Protected Methods
    }
}
