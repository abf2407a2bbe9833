/*
 * Common base for the matrix cells. It declares the SourcesMatrix and IsExpanded dependency
 * properties, loads the icon images once for all instances, and splits rendering into
 * RenderExpanded or RenderCollapsed depending on IsExpanded. When SourcesMatrix changes, the
 * control moves its PropertyChanged subscription from the old model to the new one and routes
 * notifications to an overridable handler. IsExpanded changes go to a virtual hook in the same
 * way, and shared icon rectangles give subclasses fixed positions for drawing and hit testing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace vsmPanel.Presentation.Controls
{
    public abstract class ShuffleViewMatrixMain : ShuffleViewMatrixBase
    {
        #region Public Fields

        public static readonly DependencyProperty SourcesMatrixProperty;
        public static readonly DependencyProperty IsExpandedProperty;

        #endregion Public Fields

        #region Protected Fields

        protected static readonly ImageSource _plusImageSource;
        protected static readonly ImageSource _minusImageSource;

        /// <summary>
        /// Keyed by expansion state: false maps to the down arrow and true to the up arrow, as
        /// filled in the static constructor.
        /// </summary>
        protected static IReadOnlyDictionary<bool , ImageSource> s_arrows;

        #endregion Protected Fields

        #region Protected Constructors

        static ShuffleViewMatrixMain ( )
        {
            ShuffleViewMatrixMain.SourcesMatrixProperty =
                    DependencyProperty.Register ( "SourcesMatrix" ,
                                                  typeof ( IMatrixViewModel ) ,
                                                  typeof ( ShuffleViewMatrixMain ) ,
                                                  new PropertyMetadata ( OnSourcesMatrixPropertyChanged ) );

            // The default is false, so a new control renders collapsed until IsExpanded is set;
            // plain PropertyMetadata does not itself mark the control for re-render when the value
            // changes.
            ShuffleViewMatrixMain.IsExpandedProperty =
                    DependencyProperty.Register ( "IsExpanded" ,
                                                  typeof ( bool ) ,
                                                  typeof ( ShuffleViewMatrixMain ) ,
                                                  new PropertyMetadata ( default ( bool ) ,
                                                                         OnIsExpandedChanged ) );

            // cached up front
            _plusImageSource = ImageSourceFromEmbeddedResource ( "baseline_add_black_36dp.png" );
            _minusImageSource = ImageSourceFromEmbeddedResource ( "baseline_remove_black_36dp.png" );
            s_arrows = new Dictionary<bool , ImageSource> ( ) { { false , ImageSourceFromEmbeddedResource ( "arrow-down.png" ) } , { true , ImageSourceFromEmbeddedResource ( "arrow-up.png" ) } };
        }

        protected ShuffleViewMatrixMain ( )
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        public bool IsExpanded
        {
            get => (bool)GetValue ( IsExpandedProperty );
            set => SetValue ( IsExpandedProperty , value );
        }

        public IMatrixViewModel SourcesMatrix
        {
            get => GetValue ( SourcesMatrixProperty ) as IMatrixViewModel;
            set => SetValue ( SourcesMatrixProperty , value );
        }

        #endregion Public Properties

        #region Protected Methods

        protected static void OnSourcesMatrixPropertyChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e )
        {
            var viewMatix = d as ShuffleViewMatrixMain;
            // Only the concrete MatrixViewModel is subscribed; any other IMatrixViewModel is
            // stored, but its changes never reach matrixViewModel_PropertyChanged. The old model
            // is unsubscribed first, so a replaced model no longer calls into this control.
            if ( e.OldValue is MatrixViewModel oldModel )
            {
                oldModel.PropertyChanged -= viewMatix.matrixViewModel_PropertyChanged;
            }

            if ( e.NewValue is MatrixViewModel newModel )
            {
                newModel.PropertyChanged += viewMatix.matrixViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to react to changes on the matrix model.
        /// </summary>
        protected virtual void matrixViewModel_PropertyChanged ( object sender , PropertyChangedEventArgs e )
        {
        }

        protected static void OnIsExpandedChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e )
        {
            ( d as ShuffleViewMatrixMain )?.OnIsExpandedChanged ( (bool)e.NewValue );
        }

        #endregion Protected Methods

        #region Protected Properties

        /// <summary>
        /// Both counts fall back to 0 while no SourcesMatrix is set, so layout code can use them
        /// without null checks.
        /// </summary>
        protected int SourceCount => SourcesMatrix?.SourceCount ?? 0;
        protected int TargetCount => SourcesMatrix?.CountColumn ?? 0;

        protected Rect InsertIconArrowImageRect => new ( 4 , 2 , 20 , 20 );
        /// <summary>
        /// The same icon grown by 2 px toward the left and top only: x 2 to 24 and y 0 to 22,
        /// against x 4 to 24 and y 2 to 22.
        /// </summary>
        protected Rect InsertIconArrowImageRectMouseOn => new ( 2 , 0 , 22 , 22 );

        /// <summary>
        /// Right-aligned with a 4 px margin: with RenderWidth 148 it spans x 124 to 144.
        /// </summary>
        protected Rect InsertIconPlusImageRect => new ( this.RenderWidth - 20 - 4 , 2 , 20 , 20 );
        protected Rect InsertIconPlusImageRectMouseOn => new ( RenderWidth - 20 - 4 - 2 , 0 , 22 , 22 );

        #endregion Protected Properties

        #region Protected Methods

        protected override void OnRender ( DrawingContext drawingContext )
        {
            base.OnRender ( drawingContext );

            // Exactly one of the two abstract renderers runs in each render pass.
            if ( IsExpanded )
            {
                RenderExpanded ( drawingContext );
                return;
            }

            RenderCollapsed ( drawingContext );
        }

        protected virtual void OnIsExpandedChanged ( bool state )
        {
        }

        protected abstract void RenderCollapsed ( DrawingContext drawingContext );

        protected abstract void RenderExpanded ( DrawingContext drawingContext );

        #endregion Protected Methods
    }
}
