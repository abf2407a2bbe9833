/*
 * Builds WPF brushes: a solid brush from a ColorArgb, and a left-to-right brush whose left half is
 * one flat color and whose right half is another, with no blend between them.
 */
using System.Windows.Media;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.Controls;

public class BrushFactory
{
    public static SolidColorBrush CreateSolidColorBrush(ColorArgb color)
    {
        return new(color.ToColor());
    }

    public static LinearGradientBrush CreateGradientBrush_Half(Color left, Color right)
    {
        var stopLeft = new GradientStop(left, 0D);
        // Two stops share offset 0.5 with different colors, so the color switches sharply at the
        // midpoint instead of fading across the width.
        var stopMDLeft = new GradientStop(left, 0.5D);
        var stopMDRight = new GradientStop(right, 0.5D);
        var stopRight = new GradientStop(right, 1D);

        var collectionStops = new GradientStopCollection();
        collectionStops.Add(stopLeft);
        collectionStops.Add(stopMDLeft);
        collectionStops.Add(stopMDRight);
        collectionStops.Add(stopRight);

        // An angle of 0 degrees makes the stops run horizontally from left to right.
        return new LinearGradientBrush(collectionStops, 0D);
    }
}
