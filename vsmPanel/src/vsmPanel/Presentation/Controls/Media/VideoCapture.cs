/*
 * Builds a DirectShow capture graph for one video input device, with a sample grabber set to
 * RGB24. Each frame reaches a caller-supplied callback as a raw buffer pointer and a length. The
 * constructor picks the device by index, builds the graph and reads the negotiated width, height
 * and stride; if building fails, it disposes and rethrows. Start stores the callback and runs the
 * graph, Pause pauses it, and Dispose stops and releases the graph. After disposal the grabber
 * callbacks ignore further frames, and the finalizer also calls Dispose.
 */
using DirectShowLib;
using System;
using System.Runtime.InteropServices;

namespace vsmPanel.Presentation.Controls.Media
{
    /// <summary>
    /// Allows capturing of images from a DirectShow source. Use e.g. to
    /// get images from webcam or video capture device.
    /// </summary>
    class VideoCapture : ISampleGrabberCB, IDisposable
    {


        /// <summary>
        /// _mediaControl is the same COM object as _filterGraph seen through another interface, so
        /// only the graph is released.
        /// </summary>
        private IFilterGraph2 _filterGraph = null;
        private IMediaControl _mediaControl = null;
        /// <summary>
        /// Records whether Run has succeeded, so Pause acts only on a running graph.
        /// </summary>
        private bool _isRunning;
        private Action<IntPtr, int> _bufferCallback;

        /// <summary>
        /// A frame rate or size of zero keeps the device's current format.
        /// </summary>
        public VideoCapture(int deviceIndex) :
            this(deviceIndex, 0, 0, 0)
        { }

        public VideoCapture(int deviceIndex, int frameRate) :
            this(deviceIndex, frameRate, 0, 0)
        { }

        public VideoCapture(int deviceIndex, int frameRate, int videoWidth, int videoHeight)
        {
            var devices = GetVideoDevices();
            // For example, with two devices, index 1 passes (2 > 2 is false) and index 2 throws.
            if (deviceIndex + 1 > devices.Length)
                throw new ArgumentOutOfRangeException(nameof(deviceIndex), "No video capture devices found at that index!");


            try
            {
                SetupGraph(devices[deviceIndex], frameRate, videoWidth, videoHeight);
            }
            catch
            {
                Dispose();
                throw;
            }
        }


        ~VideoCapture()
        {
            Dispose();
        }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        public int VideoStride { get; private set; }

        public bool IsDisposed { get; private set; }

        #region Public methods



        public static DsDevice[] GetVideoDevices()
        {
            return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
        }

        /// <summary>
        /// The callback is stored before Run, because frames can arrive as soon as the graph
        /// starts.
        /// </summary>
        public void Start(Action<IntPtr, int> bufferCallback)
        {
            if (bufferCallback == null)
                throw new ArgumentNullException(nameof(bufferCallback));

            _bufferCallback = bufferCallback;
            StartCapture();
        }

        public void Pause()
        {
            if (_isRunning)
            {
                DsError.ThrowExceptionForHR(_mediaControl.Pause());
                _isRunning = false;
            }
        }

        #endregion

        #region Very low-level methods

        private void SetupGraph(DsDevice device, int frameRate, int videoWidth, int videoHeight)
        {


            ISampleGrabber sampleGrabber = null;
            IBaseFilter capFilter = null;
            ICaptureGraphBuilder2 captureGraph = null;

            // The graph is kept in fields. The builder, grabber and source filter are released in
            // finally, because the graph holds its own references to the filters added to it.
            _filterGraph = (IFilterGraph2)new FilterGraph();
            _mediaControl = _filterGraph as IMediaControl;

            try
            {
                captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                sampleGrabber = (ISampleGrabber)new SampleGrabber();

                DsError.ThrowExceptionForHR(captureGraph.SetFiltergraph(_filterGraph));

                DsError.ThrowExceptionForHR(_filterGraph.AddSourceFilterForMoniker(device.Mon, null, "Video input", out capFilter));

                var baseGrabFlt = (IBaseFilter)sampleGrabber;

                // The media type and callback are set before the grabber is connected, so
                // RenderStream negotiates an RGB24 connection.
                ConfigureSampleGrabber(sampleGrabber);

                DsError.ThrowExceptionForHR(_filterGraph.AddFilter(baseGrabFlt, "Ds.NET Grabber"));

                // Any positive parameter triggers reconfiguration; parameters left at zero keep
                // the device's current values.
                if (frameRate + videoHeight + videoWidth > 0)
                    SetConfigParms(captureGraph, capFilter, frameRate, videoWidth, videoHeight);

                DsError.ThrowExceptionForHR(captureGraph.RenderStream(PinCategory.Capture, MediaType.Video, capFilter, null, baseGrabFlt));

                SaveSizeInfo(sampleGrabber);

            }
            finally
            {
                if (capFilter != null)
                {
                    Marshal.ReleaseComObject(capFilter);
                    capFilter = null;
                }
                if (sampleGrabber != null)
                {
                    Marshal.ReleaseComObject(sampleGrabber);
                    sampleGrabber = null;
                }
                if (captureGraph != null)
                {
                    Marshal.ReleaseComObject(captureGraph);
                    captureGraph = null;
                }
            }

        }

        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {

            var media = new AMMediaType();


            // Reads the format actually negotiated on the connection, which can differ from the
            // requested size.
            DsError.ThrowExceptionForHR(sampGrabber.GetConnectedMediaType(media));

            if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero)
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            var pVideoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));

            VideoWidth = pVideoHeader.BmiHeader.Width;
            VideoHeight = pVideoHeader.BmiHeader.Height;
            // Stride assumes no row padding; for example, 640 pixels at 24 bits gives 640 * 3 =
            // 1920 bytes.
            VideoStride = VideoWidth * (pVideoHeader.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            var media = new AMMediaType()
            {
                majorType = MediaType.Video,
                subType = MediaSubType.RGB24,
                formatType = FormatType.VideoInfo
            };
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Mode 1 selects BufferCB, so the grabber passes a buffer pointer and length rather
            // than calling SampleCB.
            DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
        }

        private void SetConfigParms(ICaptureGraphBuilder2 captureGraph, IBaseFilter captureFilter, int frameRate, int videoWidth, int videoHeight)
        {

            captureGraph.FindInterface(PinCategory.Capture, MediaType.Video, captureFilter, typeof(IAMStreamConfig).GUID, out object o);
            var videoStreamConfig = o as IAMStreamConfig;
            if (videoStreamConfig == null)
                throw new Exception("Failed to get IAMStreamConfig");

            DsError.ThrowExceptionForHR(videoStreamConfig.GetFormat(out AMMediaType media));

            var videoInfoHeader = new VideoInfoHeader();
            Marshal.PtrToStructure(media.formatPtr, videoInfoHeader);

            // AvgTimePerFrame is in 100-nanosecond units; for example, 30 fps gives 10000000 / 30
            // = 333333.
            if (frameRate > 0)
                videoInfoHeader.AvgTimePerFrame = 10000000 / frameRate;

            if (videoWidth > 0)
                videoInfoHeader.BmiHeader.Width = videoWidth;

            if (videoHeight > 0)
                videoInfoHeader.BmiHeader.Height = videoHeight;

            // Writes the edited header back into the same format block before SetFormat applies
            // it.
            Marshal.StructureToPtr(videoInfoHeader, media.formatPtr, false);

            DsError.ThrowExceptionForHR(videoStreamConfig.SetFormat(media));
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        private void StartCapture()
        {
            DsError.ThrowExceptionForHR(_mediaControl.Run());
            _isRunning = true;
        }

        private void CloseInterfaces()
        {
            // Stop errors are ignored, so the graph is still released during disposal or after a
            // failed setup.
            try
            {
                _mediaControl?.Stop();
            }
            catch (Exception)
            {
            }

            if (_filterGraph != null)
            {
                Marshal.ReleaseComObject(_filterGraph);
                _filterGraph = null;
            }

            _isRunning = false;
            _mediaControl = null;
            _filterGraph = null;
        }
        #endregion


        #region ISampleGrabberCB impl

        /// <summary>
        /// This is not the mode selected by SetCallback(this, 1); frames take the BufferCB path
        /// below.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample sample)
        {

            if (!IsDisposed)
            {
                IntPtr pBuffer;

                // Expected frame size from the negotiated format; larger samples are rejected.
                int nMemSize = VideoStride * VideoHeight;

                sample.GetPointer(out pBuffer);

                if (sample.GetSize() > nMemSize)
                    throw new Exception("Buffer is wrong size");

                _bufferCallback(pBuffer, nMemSize);

                Marshal.ReleaseComObject(sample);
            }


            return 0;
        }

        /// <summary>
        /// Runs on a DirectShow streaming thread. The pointer is valid only during the call, so the
        /// callback must copy whatever it needs.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr pBuffer, int bufferLength)
        {
            if (!IsDisposed)
            {
                _bufferCallback(pBuffer, bufferLength);
            }

            return 0;
        }



        #endregion

        /// <summary>
        /// Can run more than once: from the constructor's failure path, from explicit calls and
        /// from the finalizer. CloseInterfaces nulls the fields, so later runs release nothing.
        /// </summary>
        public void Dispose()
        {
            CloseInterfaces();

            IsDisposed = true;
        }


    }
}
