/*
 * Draws into a bitmap stored row by row at the address in Bits, each pixel treated as 4 bytes and
 * each row Stride = PixelWidth * 4 bytes with no gap. The Create methods return PtrRenderBitmap or
 * ArrayRenderBitmap instances, and Init is the only place here that sets Bits and the size. Lines,
 * rectangle outlines and fills, moves inside the bitmap and blits from another bitmap pass pixel
 * writes through Blend, so the current BlendMode decides whether pixels are replaced or mixed.
 * PushParameters changes that mode and returns a token whose Dispose puts the old mode back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using vsmPanel.Lib.Base;

namespace vsmPanel.Lib.Drawing;

public class RenderBitmap : IDisposable
{
    private const int ColorWhite = unchecked((int)0xFFFFFFFF);
    /// <summary>
    /// RtlMoveMemory copies size bytes and tolerates overlapping source and destination, which
    /// MoveBits relies on when shifting rows within the same buffer.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
    private static extern void MoveMemory(IntPtr dest, IntPtr src, int size);

    protected RenderBitmap()
    {
    }

    public IntPtr Bits
    {
        get;
        private set;
    }

    public int PixelWidth
    {
        get;
        private set;
    }

    public int PixelHeight
    {
        get;
        private set;
    }

    /// <summary>
    /// Read by Blend on each pixel write, and by FillRectangle and Blit to choose plain row copies
    /// when it is None; only PushParameters and SetParameters change it.
    /// </summary>
    public RenderBitmapBlendMode BlendMode
    {
        get;
        private set;
    }

    public int PixelCount
    {
        get { return PixelWidth * PixelHeight; }
    }

    public int Stride
    {
        get { return PixelWidth * 4; }
    }

    public unsafe string Content
    {
        get
        {
            // Formats at most the first 8 pixels in memory order, joined by "; "; a 2x3 bitmap
            // gives 6 entries, a 10x10 one gives 8.
            ColorArgb* bitsPtr = BitsPtr;
            int loopCount = Math.Min(8, PixelCount);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < loopCount; ++i)
            {
                if (sb.Length > 0) sb.Append("; ");
                sb.Append((*bitsPtr).ToString(true));
                bitsPtr++;
            }
            return sb.ToString();
        }
    }

    public static RenderBitmap Create(IntPtr bits, int pixelWidth, int pixelHeight)
    {
        return new PtrRenderBitmap(bits, pixelWidth, pixelHeight);
    }

    public static RenderBitmap Create(Array bits, int pixelWidth, int pixelHeight)
    {
        return new ArrayRenderBitmap(bits, pixelWidth, pixelHeight);
    }

    public static RenderBitmap Create(int pixelWidth, int pixelHeight)
    {
        // The new array is zero-filled, so every pixel starts as the default ColorArgb.
        return new ArrayRenderBitmap(new ColorArgb[pixelWidth * pixelHeight], pixelWidth, pixelHeight);
    }

    /// <summary>
    /// Rejects a zero address and any width or height below 1 before recording them, so drawing
    /// code can assume a non-empty buffer.
    /// </summary>
    protected void Init(IntPtr bits, int pixelWidth, int pixelHeight)
    {
        if (bits == IntPtr.Zero) throw new ArgumentException("bits");
        if (pixelWidth <= 0) throw new ArgumentOutOfRangeException("pixelWidth");
        if (pixelHeight <= 0) throw new ArgumentOutOfRangeException("pixelHeight");

        Bits = bits;
        PixelWidth = pixelWidth;
        PixelHeight = pixelHeight;
    }

    /// <summary>
    /// The snapshot is taken before the new mode is set, so the token holds the mode in force at
    /// the call: in None, PushParameters(AlphaBlend) returns a token holding None. Nested pushes
    /// must be disposed in reverse order to end at the first mode.
    /// </summary>
    public IDisposable PushParameters(RenderBitmapBlendMode blendMode)
    {
        RenderParameters oldParameters = new RenderParameters(this);
        BlendMode = blendMode;
        return oldParameters;
    }

    protected internal void SetParameters(RenderParameters parameters)
    {
        BlendMode = parameters.BlendMode;
    }

    public void DrawLine(int x1, int y1, int x2, int y2, ColorArgb color)
    {
        // Horizontal and vertical lines go to helpers that clip and draw both endpoints; a single
        // point has y1 == y2 and becomes a one-pixel horizontal line.
        if (y1 == y2)
        {
            DrawLineHorizontal(x1, x2, y1, color);
        }
        else if (x1 == x2)
        {
            DrawLineVertical(x1, y1, y2, color);
        }
        else
        {
            int xMax = PixelWidth;
            int yMax = PixelHeight;
            // Diagonals with both ends inside use the fixed-point DDA, which does no bounds
            // checks; otherwise the float DDA clips each pixel. Both stop before the second point.
            if ((x1 >= 0 && x1 < xMax && y1 >= 0 && y1 < yMax) &&
                (x2 >= 0 && x2 < xMax && y2 >= 0 && y2 < yMax))
            {
                DrawLineDdaOptimized(x1, y1, x2, y2, color);
            }
            else
            {
                DrawLineDdaClipped(x1, y1, x2, y2, color);
            }
        }
    }

    public unsafe void DrawRectangle(int x1, int y1, int x2, int y2, ColorArgb color)
    {
        int xMax = PixelWidth;
        int yMax = PixelHeight;
        ColorArgb* bitsPtr = BitsPtr;
        // The fast path needs both corners inside and x1 <= x2, y1 <= y2. Example, width 10,
        // (2,1)-(5,3): the first loop blends indices 12..15 for the top edge and 32..35 for the
        // bottom edge together.
        if ((x1 >= 0 && x1 < xMax && y1 >= 0 && y1 < yMax) &&
            (x2 >= 0 && x2 < xMax && y2 >= 0 && y2 < yMax))
        {
            int top = y1 * PixelWidth;
            int bottom = y2 * PixelWidth + x1;
            int right = top + x2;
            int left = top + x1;

            for (int x = left; x <= right; ++x)
            {
                bitsPtr[x] = Blend(bitsPtr[x], color);
                bitsPtr[bottom] = Blend(bitsPtr[bottom], color);
                ++bottom;
            }

            // Side edges cover only rows strictly between top and bottom: right now walks the left
            // column and x the right column; in the example bottom becomes 26, so only x = 25 and
            // right = 22 are drawn.
            right = left + PixelWidth;
            bottom -= PixelWidth;
            for (int x = top + x2 + PixelWidth; x < bottom; x += PixelWidth)
            {
                bitsPtr[x] = Blend(bitsPtr[x], color);
                bitsPtr[right] = Blend(bitsPtr[right], color);
                right += PixelWidth;
            }
        }
        else
        {
            // With any corner outside, each edge is walked in full and SetPixelClipped drops
            // points outside the bitmap.
            for (int x = x1; x <= x2; ++x)
            {
                SetPixelClipped(x, y1, color, bitsPtr);
                SetPixelClipped(x, y2, color, bitsPtr);
            }

            for (int y = y1; y <= y2; ++y)
            {
                SetPixelClipped(x1, y, color, bitsPtr);
                SetPixelClipped(x2, y, color, bitsPtr);
            }
        }
    }

    /// <summary>
    /// Both corners are included. A rectangle wholly outside the bitmap draws nothing; otherwise all
    /// four coordinates are clamped into the bitmap, and after that x1 &lt;= x2 and y1 &lt;= y2 are
    /// expected.
    /// </summary>
    public unsafe void FillRectangle(int x1, int y1, int x2, int y2, ColorArgb color)
    {
        int xMax = PixelWidth - 1;
        int yMax = PixelHeight - 1;
        ColorArgb* bitsPtr = BitsPtr;
        if (x2 < 0 || y2 < 0 || x1 > xMax || y1 > yMax) return;
        x1 = Math.Max(x1, 0);
        y1 = Math.Max(y1, 0);
        x2 = Math.Max(x2, 0);
        y2 = Math.Max(y2, 0);
        x1 = Math.Min(x1, xMax);
        y1 = Math.Min(y1, yMax);
        x2 = Math.Min(x2, xMax);
        y2 = Math.Min(y2, yMax);

        int top = y1 * PixelWidth;
        int left = top + x1;
        int right = top + x2;
        // Bytes in one clipped row; x1 = 2, x2 = 5 gives 16.
        int byteCount = (x2 - x1 + 1) * 4;

        ColorArgb* topPtr = bitsPtr + left + PixelWidth;
        IntPtr leftPtr = (IntPtr)(bitsPtr + left);
        // Without blending, the first row is filled pixel by pixel, then copied into each lower
        // row; topPtr starts one row below, so the copy loop runs y2 - y1 times.
        if (BlendMode == RenderBitmapBlendMode.None)
        {
            for (int x = left; x <= right; ++x)
            {
                bitsPtr[x] = color;
            }

            for (int y = y1; y < y2; ++y)
            {
                MoveMemory((IntPtr)topPtr, leftPtr, byteCount);
                topPtr += PixelWidth;
            }
        }
        else
        {
            // With blending each result depends on the pixel underneath, so rows cannot be copied
            // and every pixel goes through Blend.
            ColorArgb* rowPtr = bitsPtr + left;
            for (int y = y1; y <= y2; ++y)
            {
                ColorArgb* pixelsTopPtr = rowPtr;
                for (int x = x1; x <= x2; ++x)
                {
                    *pixelsTopPtr = Blend(*pixelsTopPtr, color);
                    ++pixelsTopPtr;
                }

                rowPtr += PixelWidth;
            }
        }
    }

    public void FillRectangle(IntegerRect rect, ColorArgb color)
    {
        FillRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom, color);
    }

    public void MoveBits(int destX, int destY, IntegerRect sourceRect)
    {
        // Moving up copies rows top-down, otherwise bottom-up, so a source row overlapping the
        // destination is read before it is overwritten.
        if (destY < sourceRect.Y)
        {
            MoveBitsTopDown(destX, destY, sourceRect);
        }
        else
        {
            MoveBitsBottomUp(destX, destY, sourceRect);
        }
    }

    public void MoveBits(IntegerPoint destPosition, IntegerRect sourceRect)
    {
        MoveBits(destPosition.X, destPosition.Y, sourceRect);
    }

    /// <summary>
    /// Копирует прямоугольную область с другого растрового изображения на текущее.
    /// </summary>
    /// <remarks>Этот метод аналогичен методу <see cref="MoveBits(int, int, IntegerRect)"/>,
    /// но он выполняет операцию с двумя разными изображениями.</remarks>
    public unsafe void Blit(int destX, int destY, RenderBitmap sourceBitmap, IntegerRect sourceRect)
    {
        ColorArgb* bits = BitsPtr;
        int width = PixelWidth;
        int height = PixelHeight;

        ColorArgb* sourceBits = sourceBitmap.BitsPtr;
        int sourceWidth = sourceBitmap.PixelWidth;
        int sourceHeight = sourceBitmap.PixelHeight;

        // The source is clipped to its bitmap, a destination of that size is placed at (destX,
        // destY) and clipped to this bitmap, and the copy size follows the destination.
        sourceRect = IntegerRect.Intersect(sourceRect, new IntegerRect(0, 0, sourceWidth, sourceHeight));
        IntegerRect destRect = new IntegerRect(destX, destY, sourceRect.Width, sourceRect.Height);
        destRect = IntegerRect.Intersect(destRect, new IntegerRect(0, 0, width, height));
        sourceRect.Width = destRect.Width;
        sourceRect.Height = destRect.Height;

        ColorArgb* destPtr = bits + destRect.Y * width + destRect.X;
        // The source start moves by however far the destination was clipped at top and left: destX
        // = -3 with sourceRect.X = 10 gives destRect.X = 0 and reading from column 13.
        ColorArgb* sourcePtr = sourceBits + (sourceRect.Y + destRect.Y - destY) * sourceWidth + sourceRect.X + destRect.X - destX;
        if (BlendMode == RenderBitmapBlendMode.None)
        {
            int byteCount = destRect.Width * 4;
            for (int y = destRect.Y; y < destRect.Bottom; ++y)
            {
                MoveMemory((IntPtr)destPtr, (IntPtr)sourcePtr, byteCount);
                destPtr += width;
                sourcePtr += sourceWidth;
            }
        }
        else
        {
            // This bitmap's BlendMode applies, with each source pixel as the color mixed onto its
            // destination pixel.
            for (int y = destRect.Y; y < destRect.Bottom; ++y)
            {
                ColorArgb* destPixel = destPtr;
                ColorArgb* sourcePixel = sourcePtr;
                for (int x = destRect.X; x < destRect.Right; ++x)
                {
                    *destPixel = Blend(*destPixel, *sourcePixel);
                    ++destPixel;
                    ++sourcePixel;
                }

                destPtr += width;
                sourcePtr += sourceWidth;
            }
        }
    }

    public void Blit(int destX, int destY, RenderBitmap sourceBitmap)
    {
        Blit(destX, destY, sourceBitmap, new IntegerRect(0, 0, sourceBitmap.PixelWidth, sourceBitmap.PixelHeight));
    }

    /// <summary>
    /// The drawing methods index pixels from this pointer as y * PixelWidth + x.
    /// </summary>
    private unsafe ColorArgb* BitsPtr
    {
        get
        {
            return (ColorArgb*)Bits.ToPointer();
        }
    }

    /// <summary>
    /// Blends one pixel when (x, y) lies inside the bitmap and ignores it otherwise.
    /// </summary>
    private unsafe void SetPixelClipped(int x, int y, ColorArgb color, ColorArgb* bitsPtr)
    {
        int width = PixelWidth;
        int height = PixelHeight;
        if ((x >= 0 && x < width) && (y >= 0 && y < height))
        {
            int i = y * width + x;
            bitsPtr[i] = Blend(bitsPtr[i], color);
        }
    }

    private unsafe void DrawLineDdaClipped(int x1, int y1, int x2, int y2, ColorArgb color)
    {
        int width = PixelWidth;
        ColorArgb* bitsPtr = BitsPtr;
        int dx = x2 - x1;
        int dy = y2 - y1;
        // Steps are the larger of |dx| and |dy|, so one axis moves exactly 1 per step. Example:
        // (-2,0) to (4,3) gives 6 steps, xInc 1, yInc 0.5, visiting x = -2..3 with y 0,0,1,1,2,2;
        // the first two are clipped away.
        int steps = (dy >= 0 ? dy : -dy);
        int adx = (dx >= 0 ? dx : -dx);
        if (adx > steps) steps = adx;
        if (steps != 0)
        {
            float xInc = ((float)dx) / steps;
            float yInc = ((float)dy) / steps;
            float x = x1;
            float y = y1;

            for (int i = 0; i < steps; ++i)
            {
                SetPixelClipped((int)x, (int)y, color, bitsPtr);
                x += xInc;
                y += yInc;
            }
        }
    }

    private unsafe void DrawLineDdaOptimized(int x1, int y1, int x2, int y2, ColorArgb color)
    {
        int width = PixelWidth;
        int height = PixelHeight;
        ColorArgb* bitsPtr = BitsPtr;
        int dx = x2 - x1;
        int dy = y2 - y1;

        // Fixed point with 8 fractional bits, 256 meaning one pixel: the longer axis moves one
        // whole pixel per step while the shorter accumulates a fraction, and |major| pixels are
        // drawn.
        int iDdaStep, iSteps, iDdaDiv;
        if (dy >= 0)
        {
            iDdaStep = 1 << 8;
            iSteps = dy;
        }
        else
        {
            iDdaStep = -(1 << 8);
            iSteps = -dy;
        }

        int iIncrement;
        if (dx >= 0)
        {
            iIncrement = 1;
            iDdaDiv = dx;
        }
        else
        {
            iIncrement = -1;
            iDdaDiv = -dx;
        }

        // X-major. Example, width 100, (10,10) to (14,12): the y step is 512 / 4 = 128, so rows
        // 10, 10, 11, 11 for x = 10..13.
        if (iDdaDiv > iSteps)
        {
            int iDdaStepDiv = (dy << 8) / iDdaDiv;
            int y = y1 << 8;

            for (int i = 0; i < iDdaDiv; ++i)
            {
                int temp = (y >> 8) * width + x1;
                bitsPtr[temp] = Blend(bitsPtr[temp], color);
                x1 += iIncrement;
                y += iDdaStepDiv;
            }
        }
        else if (iSteps != 0)
        {
            // Y-major: row and column stay packed in one fixed-point pixel index. Example, width
            // 100, (10,10) to (11,14): the x step is 64 and indices are 1010, 1110, 1210, 1310.
            // The shift keeps int range only below 2^23 pixels.
            int iDdaIncrement = (dx << 8) / iSteps;
            int x = (x1 + y1 * width) << 8;
            int iDdaStep_width = iDdaStep * width;

            for (int i = 0; i < iSteps; ++i)
            {
                int temp = x >> 8;
                bitsPtr[temp] = Blend(bitsPtr[temp], color);
                x += iDdaIncrement;
                x += iDdaStep_width;
            }
        }
    }

    private unsafe void DrawLineHorizontal(int x1, int x2, int y, ColorArgb color)
    {
        int height = PixelHeight;
        // Both ends are clamped into the row and put in order, so the line may run right to left
        // and both endpoints are drawn.
        if (y < 0 || y >= height) return;

        int width = PixelWidth;
        int x1_clipped = x1, x2_clipped = x2;
        x1_clipped = Math.Max(x1_clipped, 0);
        x1_clipped = Math.Min(x1_clipped, width - 1);
        x2_clipped = Math.Max(x2_clipped, 0);
        x2_clipped = Math.Min(x2_clipped, width - 1);

        if (x1_clipped > x2_clipped) Tools.Swap(ref x1_clipped, ref x2_clipped);

        ColorArgb* destPtr = BitsPtr + y * width + x1_clipped;
        for (int x = x1_clipped; x <= x2_clipped; ++x)
        {
            *destPtr = Blend(*destPtr, color);
            ++destPtr;
        }
    }

    private unsafe void DrawLineVertical(int x, int y1, int y2, ColorArgb color)
    {
        int width = PixelWidth;
        // As the horizontal case with x and y swapped; the pointer steps one row of width pixels
        // at a time.
        if (x < 0 || x >= width) return;

        int height = PixelHeight;
        int y1_clipped = y1, y2_clipped = y2;
        y1_clipped = Math.Max(y1_clipped, 0);
        y1_clipped = Math.Min(y1_clipped, height - 1);
        y2_clipped = Math.Max(y2_clipped, 0);
        y2_clipped = Math.Min(y2_clipped, height - 1);

        if (y1_clipped > y2_clipped) Tools.Swap(ref y1_clipped, ref y2_clipped);

        ColorArgb* destPtr = BitsPtr + y1_clipped * width + x;
        for (int y = y1_clipped; y <= y2_clipped; ++y)
        {
            *destPtr = Blend(*destPtr, color);
            destPtr += width;
        }
    }

    private unsafe void MoveBitsTopDown(int destX, int destY, IntegerRect sourceRect)
    {
        ColorArgb* bits = BitsPtr;
        int width = PixelWidth;
        int height = PixelHeight;

        IntegerRect bitmapRect = new IntegerRect(0, 0, width, height);
        // Clipping and source offset work as in Blit, all within this one bitmap.
        sourceRect = IntegerRect.Intersect(bitmapRect, sourceRect);
        IntegerRect destRect = new IntegerRect(destX, destY, sourceRect.Width, sourceRect.Height);
        destRect = IntegerRect.Intersect(bitmapRect, destRect);

        int byteCount = destRect.Width * 4;

        ColorArgb* destPtr = bits + destRect.Y * width + destRect.X;
        ColorArgb* sourcePtr = bits + (sourceRect.Y + destRect.Y - destY) * width + sourceRect.X + destRect.X - destX;

        for (int y = destRect.Y; y < destRect.Bottom; ++y)
        {
            MoveMemory((IntPtr)destPtr, (IntPtr)sourcePtr, byteCount);
            destPtr += width;
            sourcePtr += width;
        }
    }

    /// <summary>
    /// Starts at the last row of the clipped destination and its matching source row and moves up,
    /// so each row is read before a downward move overwrites it.
    /// </summary>
    private unsafe void MoveBitsBottomUp(int destX, int destY, IntegerRect sourceRect)
    {
        ColorArgb* bits = BitsPtr;
        int width = PixelWidth;
        int height = PixelHeight;

        IntegerRect bitmapRect = new IntegerRect(0, 0, width, height);
        // Clipping is the same as in MoveBitsTopDown.
        sourceRect = IntegerRect.Intersect(bitmapRect, sourceRect);
        IntegerRect destRect = new IntegerRect(destX, destY, sourceRect.Width, sourceRect.Height);
        destRect = IntegerRect.Intersect(bitmapRect, destRect);

        int byteCount = destRect.Width * 4;

        ColorArgb* destPtr = bits + (destRect.Bottom - 1) * width + destRect.X;
        ColorArgb* sourcePtr = bits + (sourceRect.Y + destRect.Bottom - 1 - destY) * width + sourceRect.X + destRect.X - destX;

        for (int y = destRect.Y; y < destRect.Bottom; ++y)
        {
            MoveMemory((IntPtr)destPtr, (IntPtr)sourcePtr, byteCount);
            destPtr -= width;
            sourcePtr -= width;
        }
    }

    /// <summary>
    /// None overwrites with the source, the two alpha modes mix source over destination via
    /// ColorArgb, and Anded ANDs the two pixels bitwise. Any other mode throws ArgumentException.
    /// </summary>
    private ColorArgb Blend(ColorArgb destArgb, ColorArgb sourceArgb)
    {
        if (BlendMode == RenderBitmapBlendMode.None)
        {
            return sourceArgb;
        }
        else if (BlendMode == RenderBitmapBlendMode.AlphaBlend)
        {
            return ColorArgb.AlphaBlend(destArgb, sourceArgb);
        }
        else if (BlendMode == RenderBitmapBlendMode.AlphaComposite)
        {
            return ColorArgb.AlphaComposite(destArgb, sourceArgb);
        }
        else if (BlendMode == RenderBitmapBlendMode.Anded)
        {
            // ANDs all 32 bits, alpha included.
            return new ColorArgb { Argb = destArgb.Argb & sourceArgb.Argb };
        }
        else
        {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Releases nothing at this level.
    /// </summary>
    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Token PushParameters returns, holding the BlendMode in force when it was made.
    /// </summary>
    protected internal class RenderParameters : IDisposable
    {
        public RenderParameters(RenderBitmap bitmap)
        {
            Bitmap = bitmap;
            BlendMode = bitmap.BlendMode;
        }

        public RenderBitmapBlendMode BlendMode
        {
            get;
            private set;
        }

        public RenderBitmap Bitmap
        {
            get;
            private set;
        }

        /// <summary>
        /// Disposing again restores the same saved mode once more.
        /// </summary>
        public void Dispose()
        {
            Bitmap.SetParameters(this);
        }
    }
}
