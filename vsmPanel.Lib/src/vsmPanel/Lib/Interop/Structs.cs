/*
 * Explicit-layout copies of the BMP file header and the bitmap info header, for reading or writing
 * device-independent bitmaps.
 */
using System.Runtime.InteropServices;


namespace vsmPanel.Lib.Interop;

[StructLayout(LayoutKind.Explicit)]
public struct BITMAPFILEHEADER
{
    [FieldOffset(0)]
    public ushort bfType;

    /// <summary>
    /// Offset 2 rather than 4 because the file header is packed into 14 bytes on disk. Natural
    /// alignment would shift this field and every field after it.
    /// </summary>
    [FieldOffset(2)]
    public uint bfSize;

    [FieldOffset(6)]
    public ushort bfReserved1;

    [FieldOffset(8)]
    public ushort bfReserved2;

    [FieldOffset(10)]
    public uint bfOffBits;
}

[StructLayout(LayoutKind.Explicit)]
public struct BITMAPINFOHEADER
{
    [FieldOffset(0)]
    public uint biSize;

    [FieldOffset(4)]
    public int biWidth;

    /// <summary>
    /// A positive height means rows are stored bottom-up, and a negative one means top-down.
    /// </summary>
    [FieldOffset(8)]
    public int biHeight;

    [FieldOffset(12)]
    public ushort biPlanes;

    [FieldOffset(14)]
    public ushort biBitCount;

    [FieldOffset(16)]
    public uint biCompression;

    [FieldOffset(20)]
    public uint biSizeImage;

    [FieldOffset(24)]
    public int biXPelsPerMeter;

    [FieldOffset(28)]
    public int biYPelsPerMeter;

    [FieldOffset(32)]
    public uint biClrUsed;

    [FieldOffset(36)]
    public uint biClrImportant;
}
