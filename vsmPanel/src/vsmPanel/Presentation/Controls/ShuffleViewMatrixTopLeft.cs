/*
 * Draws the top-left header cell of the matrix: a rounded background, the targets name from
 * TopLeftContext, a pair of arrow buttons along the bottom edge and the plus icon at the top
 * right. Two more Trigger objects, for the expand and collapse buttons, join the inherited add
 * trigger; mouse moves update them by hit testing, and their Changed events redraw. A mouse-up
 * inside an arrow button calls Collapse or Expand on TopLeftContext, and any property change on
 * that context calls InvalidateVisualBeginInvoke. The inherited expanded and collapsed renderers
 * are left empty, so the header draws the same in both states.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Trigger = vsmPanel.Presentation.Controls.Shuffle.ViewModel.Trigger;

namespace vsmPanel.Presentation.Controls
{
    public class ShuffleViewMatrixTopLeft : ShuffleViewMatrixLeft
    {
        #region Public Constructors

        public ShuffleViewMatrixTopLeft ( )
        {
            this._triggerExpand = new Trigger ( );
            this._triggerExpand.Changed += this._triggerExpand_Changed;

            this._triggerCollapse = new Trigger ( );
            this._triggerCollapse.Changed += this._triggerCollapse_Changed;
        }

        #endregion Public Constructors

        #region Public Fields

        /// <summary>
        /// Changes run through OnTopLeftContextPropertyChanged, which moves the PropertyChanged
        /// subscription to the new value.
        /// </summary>
        public static readonly DependencyProperty TopLeftContextProperty =
            DependencyProperty.Register ( "TopLeftContext" ,
                                          typeof ( ITopLeftViewModel ) ,
                                          typeof ( ShuffleViewMatrixTopLeft ) ,
                                          new PropertyMetadata ( OnTopLeftContextPropertyChanged ) );

        #endregion Public Fields

        #region Private Methods

        private static void OnTopLeftContextPropertyChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e )
        {
            ( d as ShuffleViewMatrixTopLeft )?.TopLeftContextPropertyChanged ( e );
        }

        private void TopLeftContext_PropertyChanged ( object sender , PropertyChangedEventArgs e )
        {
            InvalidateVisualBeginInvoke ( );
        }

        private void _triggerCollapse_Changed ( object sender , System.EventArgs e )
        {
            InvalidateVisual ( );
        }

        private void _triggerExpand_Changed ( object sender , System.EventArgs e )
        {
            InvalidateVisual ( );
        }

        #endregion Private Methods

        #region Public Properties

        public ITopLeftViewModel TopLeftContext
        {
            get => GetValue ( TopLeftContextProperty ) as ITopLeftViewModel;
            set => SetValue ( TopLeftContextProperty , value );
        }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Both buttons share the bottom 20 px of the cell, side by side: expand at x 4 to 24,
        /// collapse at x 24 to 44.
        /// </summary>
        protected Rect InsertIconExpandImageRect => new ( 4 , RenderHeight - 20 , 20 , 20 );
        protected Rect InsertIconCollapseImageRect => new ( 24 , RenderHeight - 20 , 20 , 20 );

        protected Trigger _triggerExpand;
        protected Trigger _triggerCollapse;

        #endregion Protected Properties

        #region Private Methods

        private void TopLeftContextPropertyChanged ( DependencyPropertyChangedEventArgs e )
        {
            // The context is hooked through INotifyPropertyChanged rather than ITopLeftViewModel,
            // so a context that raises no notifications is still drawn, but it is only redrawn
            // when something else invalidates the control.
            if ( e.OldValue is INotifyPropertyChanged oldINotify )
            {
                oldINotify.PropertyChanged -= this.TopLeftContext_PropertyChanged;
            }

            if ( e.NewValue is INotifyPropertyChanged newINotify )
            {
                newINotify.PropertyChanged += this.TopLeftContext_PropertyChanged;
            }
        }

        #endregion Private Methods

        #region Protected Methods

        protected override double RenderHeight => GetRenderTargetHeight ( 2 );

        #endregion Protected Methods

        #region Private Methods

        private void RenderHeaderLine ( DrawingContext context )
        {
            // draw base rect
            context.DrawRoundedRectangle ( Background , null , new Rect ( 0 , 0 , RenderWidth , RenderHeight ) , CornerRadius , CornerRadius );

            // set up sizes
            string text = TopLeftContext?.TargetsName ?? string.Empty;

            double xTextLeft = 4.0;
            double yTextTopMargin = 4.0;

            // -4 left and right magin
            FormattedText formattedText = NewFormattedText ( text ,
                                                             DEFAULT_FONT_SIZE ,
                                                             TextAlignment.Left ,
                                                             RenderWidth - 8 ,
                                                             null );

            // Highlights are painted before the arrow images so the icons stay visible over them.
            if ( this._triggerCollapse.State )
            {
                Rect r = InsertIconCollapseImageRect;
                RenderButtonMouseMove ( context ,
                                        r ,
                                       null ,
                                       null );
            }

            if ( this._triggerExpand.State )
            {
                Rect r = InsertIconExpandImageRect;
                RenderButtonMouseMove ( context ,
                                        r ,
                                       null ,
                                       null );
            }

            // Collapse shows the up arrow and expand shows the down arrow, the same bool keys
            // RenderLeftLine uses for expanded and collapsed rows.
            context.DrawImage ( s_arrows[true] , InsertIconCollapseImageRect );
            context.DrawImage ( s_arrows[false] , InsertIconExpandImageRect );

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

        #endregion Private Methods

        #region Protected Methods

        protected override void OnRender ( DrawingContext drawingContext )
        {
            // Base rendering dispatches to RenderExpanded or RenderCollapsed, both empty here; the
            // header line is then drawn over anything the base classes painted.
            base.OnRender ( drawingContext );

            RenderHeaderLine ( drawingContext );
        }

        protected override void OnIsExpandedChanged ( bool state )
        {
        }

        protected override void RenderCollapsed ( DrawingContext drawingContext )
        {
        }

        protected override void RenderExpanded ( DrawingContext drawingContext )
        {
        }

        #endregion Protected Methods

        #region Protected Methods

        protected override void OnMouseUp ( MouseButtonEventArgs e )
        {
            base.OnMouseUp ( e );

            Point pointClicked = e.GetPosition ( this );

            // The two checks are independent and Rect.Contains includes edges, so a click exactly
            // at x = 24 falls inside both rects and calls Collapse and then Expand.
            if ( this.InsertIconCollapseImageRect.Contains ( pointClicked ) )
            {
                // The null-conditional call makes arrow clicks do nothing while no context is set.
                this.TopLeftContext?.Collapse ( );
            }

            if ( this.InsertIconExpandImageRect.Contains ( pointClicked ) )
            {
                this.TopLeftContext?.Expand ( );
            }
        }

        protected override void OnMouseLeave ( MouseEventArgs e )
        {
            // The base call clears the expand/collapse strip and add triggers; these lines clear
            // the two arrow triggers, so no highlight stays after the pointer leaves.
            base.OnMouseLeave ( e );

            this._triggerExpand.Strobe ( false );
            this._triggerCollapse.Strobe ( false );
        }

        protected override void OnMouseMove ( MouseEventArgs e )
        {
            // base.OnMouseMove is not called, so the inherited ExpandCollapseTapRect trigger is
            // not updated here; only the arrow and add triggers follow the pointer.
            Point p = e.GetPosition ( this );

            this._triggerExpand.Strobe ( this.InsertIconExpandImageRect.Contains ( p ) );
            this._triggerCollapse.Strobe ( this.InsertIconCollapseImageRect.Contains ( p ) );
            this._triggerAdd.Strobe ( this.InsertIconPlusImageRect.Contains ( p ) );
        }

        #endregion Protected Methods
    }
}
