/*
 * Maps audio levels in dB to segment indices of a bar meter for several metering scales, and
 * builds the text label for each segment. The abstract base holds the range, offset, decay and
 * segment count. The subclasses mainly fill four parallel tables: ScaleLabels, ScaleValues (dB
 * marks in descending order), and LabelIndices26 and LabelIndices53, which give the segment for
 * each mark in the 26- and 53-segment layouts. SegmentFromDb shifts a level by the offset and
 * clamps out-of-range levels to the end segments. Otherwise it finds the two marks around the
 * level and interpolates linearly between their segments. Segment 0 is the loudest end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Diagnostics;

namespace vsmPanel.Presentation.Controls.Ppm;

internal abstract class PpmLogic
{
    /// <summary>
    /// Text for each scale mark, read in step with the active label-index table, so it needs at
    /// least as many entries as that table.
    /// </summary>
    protected string[] ScaleLabels;

    /// <summary>
    /// MinDb and MaxDb are stored as the visual bounds minus offsetDb, so VisualMinDb and
    /// VisualMaxDb give the arguments back; e.g. AES passes -66, 0 and offset -18, storing MinDb
    /// -48 and MaxDb 18. Only 26 or 53 segments pass the guard, anything else throws.
    /// </summary>
    protected PpmLogic(int segmentCount, double visualMinimum, double visualMaximum,
        Tuple<int, int> colorThresholds, double offsetDb = 0, double decay = 1500, bool drawMarkers = true,
        bool isLabelNegative = true)
    {
        Guard.IsNotNull(colorThresholds, nameof(colorThresholds));
        Guard.IsTrue(segmentCount == 26 || segmentCount == 53, "segmentCount is 26 or 53");
        DefaultSegmentCount = segmentCount;
        SegmentCount = segmentCount;
        MinDb = visualMinimum - offsetDb;
        MaxDb = visualMaximum - offsetDb;
        OffsetDb = offsetDb;
        ColorThresholds = colorThresholds;
        DrawMarkers = drawMarkers;
        Decay = decay;
        IsLabelNegative = isLabelNegative;
    }

    public bool IsLabelNegative { get; }

    /// <summary>
    ///     Number of segments
    /// </summary>
    public int DefaultSegmentCount { get; }

    /// <summary>
    ///     Decay rate
    /// </summary>
    public double Decay { get; protected set; }

    /// <summary>
    ///     Number of segments
    /// </summary>
    public int SegmentCount { get; protected set; }

    /// <summary>
    ///     PPM offset
    /// </summary>
    public double OffsetDb { get; protected set; }

    /// <summary>
    ///     dB level at minimum value
    /// </summary>
    public double MinDb { get; protected set; }

    /// <summary>
    ///     dB level at maximum value
    /// </summary>
    public double MaxDb { get; protected set; }

    /// <summary>
    ///     Visual minimum value
    /// </summary>
    public double VisualMinDb => MinDb + OffsetDb;

    /// <summary>
    ///     Visual maximum value
    /// </summary>
    public double VisualMaxDb => MaxDb + OffsetDb;

    public Tuple<int, int> ColorThresholds { get; }

    public bool DrawMarkers { get; }

    /// <summary>
    /// LabelIndices picks one of these tables by the current SegmentCount, so UpdateSegmentCount
    /// switches layouts without rebuilding anything.
    /// </summary>
    protected int[] LabelIndices26 { get; set; }
    protected int[] LabelIndices53 { get; set; }

    /// <summary>
    ///     Indices for segments with values
    /// </summary>
    public int[] LabelIndices => SegmentCount == 26 ? LabelIndices26 : LabelIndices53;

    /// <summary>
    /// dB marks in descending order, parallel to ScaleLabels and to each label-index table;
    /// SegmentFromVisualValue relies on that order.
    /// </summary>
    public int[] ScaleValues { get; protected set; }

    /// <summary>
    ///     Convert dB value to segment
    /// </summary>
    /// <param name="db">dB value</param>
    /// <returns>Segment</returns>
    public int SegmentFromDb(double db)
    {
        // Levels at or below MinDb go to the last (bottom) segment and levels at or above MaxDb go
        // to segment 0, before any table lookup.
        var visualValue = db + OffsetDb;
        if (visualValue <= VisualMinDb)
            return SegmentCount - 1;
        if (visualValue >= VisualMaxDb)
            return 0;

        // Example, digital scale with 53 segments, db -15: the search stops at mark -10 (index 1),
        // and GetSegment(-15, 2) interpolates between -10 at segment 14 and -20 at segment 26,
        // giving (int)(5 * -12 / 10 + 26) = 20.
        var segment = SegmentFromVisualValue(db + OffsetDb);

        // Additional protection from index overflow
        return Math.Min(SegmentCount - 1, Math.Max(0, segment));
    }

    /// <summary>
    /// Accepts only 26 or 53 and throws otherwise; DefaultSegmentCount stays as it was so
    /// ResetSegmentCount can restore it.
    /// </summary>
    public void UpdateSegmentCount(int segmentCount)
    {
        Guard.IsTrue(segmentCount == 26 || segmentCount == 53, "segmentCount is 26 or 53");

        SegmentCount = segmentCount;
    }

    public int ResetSegmentCount()
    {
        SegmentCount = DefaultSegmentCount;
        return DefaultSegmentCount;
    }

    /// <summary>
    ///     Calculate fall rate
    /// </summary>
    /// <param name="value">Current value</param>
    /// <param name="timeSpan">Measurement interval</param>
    /// <param name="decay">Optional decay pass</param>
    /// <returns>New value taking fall rate into account</returns>
    public double CalculateFallRate(double value, long timeSpan, double decay)
    {
        // Lowers value by timeSpan * 20 / decay, using the instance Decay when decay is zero or
        // negative; e.g. timeSpan 85 with Decay 1700 lowers it by 1, so a larger decay gives a
        // slower fall.
        return value - timeSpan * 20L / (decay <= 0 ? Decay : decay);
    }

    public virtual int SegmentFromVisualValue(double value)
    {
        // Walks from the lowest mark upward and stops at the lowest mark the value does not
        // exceed, then interpolates towards the next lower mark; a value above every mark maps to
        // segment 0.
        for (var i = ScaleValues.Length; --i >= 0;)
            if (value <= ScaleValues[i])
                return GetSegment(value, i + 1);

        return 0;
    }

    public virtual IList<string> GetLabels()
    {
        // Entries stay null except at the segments named by the active label-index table.
        var labels = new string[SegmentCount];
        return FillSegmetLabels(labels, SegmentCount == 26 ? LabelIndices26 : LabelIndices53, ScaleLabels);
    }

    protected IList<string> FillSegmetLabels(string[] labels, int[] labelIndices, string[] scaleLabels)
    {
        // Pairs the n-th label index with the n-th scale label; the new List is a copy of the
        // array.
        var i = 0;
        foreach (var labelIndex in labelIndices) labels[labelIndex] = scaleLabels[i++];

        return new List<string>(labels);
    }

    /// <summary>
    /// The value lies between ScaleValues[index - 1] and ScaleValues[index]. When index runs past
    /// the last mark, the value is below every mark, and the segment just after the last labelled
    /// one is returned for SegmentFromDb to clamp. dbInc is positive and indexInc negative, so a
    /// higher dB gives a smaller segment.
    /// </summary>
    protected int GetSegment(double value, int index)
    {
        int segment;
        if (index >= ScaleValues.Length)
            segment = LabelIndices[index - 1] + 1;
        else if (LabelIndices != null)
        {
            var dbInc = ScaleValues[index - 1] - ScaleValues[index];
            var indexInc = LabelIndices[index - 1] - LabelIndices[index];
            segment = (int)((value - ScaleValues[index]) * indexInc / dbInc + LabelIndices[index]);
        }
        else
        {
            segment = 0;
        }

        return segment;
    }
}

internal sealed class DigitalPpmLogic : PpmLogic
{
    /// <summary>
    /// A segments value of 0 becomes 53, and the base guard rejects anything but 26 or 53; this
    /// scale spans -60 to 0 dB with no offset.
    /// </summary>
    public DigitalPpmLogic(int segments = 53)
        : base(segments == 0 ? 53 : segments, -60.0, 0.0, Tuple.Create(15, 30), 0.0, 1700.0)
    {
        ScaleLabels = ["0", "-10", "-20", "-30", "-40", "-60"];
        ScaleValues = [0, -10, -20, -30, -40, -60];
        LabelIndices26 = [0, 6, 13, 18, 22, 25];
        LabelIndices53 = [0, 14, 26, 37, 45, 52];
    }
}

internal class AesPpmLogic : PpmLogic
{
    public AesPpmLogic(int segments) : base(segments == 0 ? 53 : segments, -66, 0, Tuple.Create(10, 20), -18,
        1500)
    {
        ScaleLabels = ["0", "-5", "-10", "-15", "-20", "-25", "-30", "-35", "-40", "-50", "-60"];
        ScaleValues = [0, -5, -10, -15, -20, -25, -30, -35, -40, -50, -60];
        LabelIndices26 = [0, 3, 7, 10, 13, 16, 18, 20, 22, 24, 25];
        LabelIndices53 = [0, 7, 14, 20, 26, 31, 37, 41, 45, 48, 52];
    }
}

internal class BbcPpmLogic : PpmLogic
{
    /// <summary>
    /// Marks run from +12 down to -12 dB in 4 dB steps, labelled 7 down to 1, and markers are
    /// turned off.
    /// </summary>
    public BbcPpmLogic(int segments)
        : base(segments == 0 ? 53 : segments, -12, 12, Tuple.Create(8, 16), 0, 2333, drawMarkers: false)
    {
        ScaleLabels = ["7", "6", "5", "4", "3", "2", "1"];
        ScaleValues = [12, 8, 4, 0, -4, -8, -12];
        LabelIndices26 = [0, 4, 8, 12, 16, 20, 24];
        LabelIndices53 = [0, 8, 16, 24, 32, 40, 48];
    }
}

internal class CbcPpmLogic : PpmLogic
{
    public CbcPpmLogic(int segments) : base(segments == 0 ? 53 : segments, -65, 0, Tuple.Create(20, 41), -18,
        2333, isLabelNegative: false)
    {
        ScaleLabels = ["0", "-5", "-10", "-15", "-20", "-25", "-30", "-40", "-50", "-60"];
        ScaleValues = [0, -5, -10, -15, -20, -25, -30, -40, -50, -60];
        LabelIndices26 = [0, 3, 7, 10, 13, 16, 18, 22, 24, 25];
        LabelIndices53 = [0, 7, 14, 20, 26, 31, 37, 45, 48, 52];
    }
}

internal class NordicPpmLogic : PpmLogic
{
    /// <summary>
    /// The last label index is 54 in the 53 layout and 27 in the 26 layout, past SegmentCount - 1;
    /// the larger array in GetLabels below holds them.
    /// </summary>
    public NordicPpmLogic(int segments) : base(segments == 0 ? 53 : segments, -44, 12, Tuple.Create(12, 24), 0,
        1500)
    {
        ScaleLabels = ["+12", "+6", "TEST", "-6", "-12", "-18", "-24", "-30", "-36", "-42"];
        ScaleValues = [12, 6, 0, -6, -12, -18, -24, -30, -36, -42];
        LabelIndices26 = [0, 3, 6, 9, 12, 15, 18, 21, 24, 27];
        LabelIndices53 = [0, 6, 12, 18, 24, 30, 36, 42, 48, 54];
    }

    /// <summary>
    /// Allocating two entries beyond SegmentCount lets label indices up to SegmentCount + 1 fit,
    /// e.g. 54 for 53 segments.
    /// </summary>
    public override IList<string> GetLabels()
    {
        var labels = new string[SegmentCount + 2]; // Number of segments, PRL, Test
        return FillSegmetLabels(labels, SegmentCount == 26 ? LabelIndices26 : LabelIndices53, ScaleLabels);
    }
}

internal class DinPpmLogic : PpmLogic
{
    /// <summary>
    /// The visual range is -55 to 5.5 with offset -6. The top mark +5 sits just below VisualMaxDb,
    /// so levels between the two exceed every mark and map to segment 0.
    /// </summary>
    public DinPpmLogic(int segments) : base(segments == 0 ? 53 : segments, -55, 5.5, Tuple.Create(11, 31), -6,
        1700)
    {
        ScaleLabels = ["+5", "0", "-5", "-10", "-20", "-30", "-40", "-50"];
        ScaleValues = [5, 0, -5, -10, -20, -30, -40, -50];
        LabelIndices26 = [0, 4, 8, 12, 18, 22, 24, 25];
        LabelIndices53 = [0, 7, 14, 23, 36, 44, 49, 52];
    }
}
