// Stand-in for the DirectShowLib package (DirectShow video capture interop for .NET), which is not
// served. It holds only the interfaces and members that VideoCapture.cs (012) calls. No capture
// device and no filter graph are rebuilt here: the device enumeration reports no video capture
// devices, so VideoCapture refuses every device index and the media player lists no capture devices.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IGraphBuilder
    {
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);

        int AddSourceFilterForMoniker(IMoniker moniker, IBindCtx bindContext, string filterName, out IBaseFilter filter);
    }

    public interface IMediaControl
    {
        int Run();

        int Pause();

        int Stop();
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder graph);

        int RenderStream(Guid pinCategory, Guid mediaType, object source, IBaseFilter compressor, IBaseFilter renderer);

        int FindInterface(Guid category, Guid mediaType, IBaseFilter filter, Guid interfaceId, out object found);
    }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr buffer);

        int GetSize();
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);

        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType mediaType);

        int GetConnectedMediaType(AMMediaType mediaType);

        /// <summary>whichMethod 0 calls SampleCB, 1 calls BufferCB.</summary>
        int SetCallback(ISampleGrabberCB callback, int whichMethod);
    }

    public interface IAMStreamConfig
    {
        int GetFormat(out AMMediaType mediaType);

        int SetFormat(AMMediaType mediaType);
    }

    /// <summary>The filter graph manager. Not rebuilt: no graph runs in this stand-in.</summary>
    public class FilterGraph
    {
    }

    /// <summary>The capture graph builder. Not rebuilt: no graph runs in this stand-in.</summary>
    public class CaptureGraphBuilder2
    {
    }

    /// <summary>The sample grabber filter. Not rebuilt: no graph runs in this stand-in.</summary>
    public class SampleGrabber
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>A capture device found by category.</summary>
    public class DsDevice
    {
        public IMoniker Mon { get; }

        public string Name { get; }

        /// <summary>No capture device is rebuilt, so every category lists no devices.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid category) => Array.Empty<DsDevice>();
    }

    public static class DsError
    {
        /// <summary>Throws the exception that a failed HRESULT (negative value) stands for.</summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        /// <summary>Frees the format block of a media type and clears it.</summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
                return;
            if (mediaType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }
}
