using System;
using System.Runtime.InteropServices;

namespace vsmPanel.Lib.Drawing;

/// <summary>
/// Draws on a managed array of 4-byte pixels. The array is pinned for the life of the bitmap,
/// since RenderBitmap works through a raw pointer; Dispose releases it.
/// </summary>
internal class ArrayRenderBitmap : RenderBitmap
{
    private GCHandle _handle;

    public ArrayRenderBitmap(Array bits, int pixelWidth, int pixelHeight)
    {
        _handle = GCHandle.Alloc(bits, GCHandleType.Pinned);
        Init(_handle.AddrOfPinnedObject(), pixelWidth, pixelHeight);
    }

    public override void Dispose()
    {
        if (_handle.IsAllocated)
        {
            _handle.Free();
        }
        base.Dispose();
    }
}
