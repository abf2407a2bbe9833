/*
 * Models one area of an image map: fixed settings and a polygon outline are set once at
 * construction, while activity, selection, label, picture and foreground colour are observable for
 * binding. The outline is turned lazily into a WPF path markup string. The bounding rectangle is
 * derived by parsing that string, so both values share one cache that is cleared together.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Text;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Base;

namespace vsmPanel.PresentationBinding;

public partial class ImageMapRegion : ObservableObject
{
    public ImageMapRegion(int buttonIndex, ColorArgb activeColor, bool isClickable, bool isButtonContentVisible, double backgroundOpacity, IEnumerable<DoublePoint> points)
    {
        ButtonIndex = buttonIndex;
        ActiveColor = activeColor;
        IsClickable = isClickable;
        IsButtonContentVisible = isButtonContentVisible;
        BackgroundOpacity = backgroundOpacity;
        Points = points;
    }

    public int ButtonIndex { get; }

    public ColorArgb ActiveColor { get; }

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _isSelected;

    public bool IsClickable { get; }

    public bool IsButtonContentVisible { get; }

    [ObservableProperty]
    private string? _label;

    [ObservableProperty]
    private ImageSource? _pictureImageSource;

    [ObservableProperty]
    private ColorArgb _foregroundColor;

    public double BackgroundOpacity { get; }

    public IEnumerable<DoublePoint> Points { get; }

    #region Derived Values

    private string? _pathData;

    private Rect? _boundingRect;

    public Rect BoundingRect
    {
        get
        {
            // Rect.Empty is returned, and nothing is cached, while there are no points to parse.
            if (!_boundingRect.HasValue && PathData != null)
            {
                var geometry = Geometry.Parse(PathData);
                _boundingRect = geometry.Bounds;
            }
            return _boundingRect ?? Rect.Empty;
        }
    }

    public string? PathData
    {
        get
        {
            // Builds a closed path once, e.g. points (0,0),(10,0),(10,5) give "M0,0 L10,0 L10,5
            // Z"; with no points it stays null and is tried again on each read.
            if (_pathData == null && Points.Any())
            {
                var firstPoint = Points.First();
                // Invariant formatting keeps a period as the decimal separator, since a comma
                // already separates X from Y.
                var buffer = new StringBuilder(FormattableString.Invariant($"M{firstPoint.X},{firstPoint.Y}"));
                Points.Skip(1).ForEach(point => buffer.Append(FormattableString.Invariant($" L{point.X},{point.Y}")));
                buffer.Append(" Z");
                _pathData = buffer.ToString();
            }
            return _pathData;
        }
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // Clearing both caches together keeps the bounds in step with the path text on the next
        // read.
        if (e.PropertyName == "Points")
        {
            _pathData = null;
            _boundingRect = null;
        }
        base.OnPropertyChanged(e);
    }

    #endregion
}
