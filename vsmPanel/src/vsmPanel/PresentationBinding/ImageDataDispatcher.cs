/*
 * Decodes incoming image bytes on worker threads and hands the results out in batches. ReadExpress
 * queues each payload with its gadget RSN. One worker per processor takes items off the queue,
 * decodes them into frozen images and stores them by RSN, so a newer image replaces an older one
 * not yet delivered. Every 40 ms a timer drains the stored images into one dictionary and raises
 * ImageReceived with it. Dispose stops the workers before releasing the stop event and the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using vsmPanel.Transport;

namespace vsmPanel.PresentationBinding
{
    public sealed class ImageDataDispatcher : IDisposable
    {
        private readonly Thread[] _threads;
        private readonly Timer _timer;
        private readonly ManualResetEventSlim _manualResetEvent = new ManualResetEventSlim(false);
        private readonly ConcurrentQueue<Tuple<ulong, byte[]>> _imageBuffer = new ConcurrentQueue<Tuple<ulong, byte[]>>();
        private readonly ConcurrentDictionary<ulong, ImageSource> _images = new ConcurrentDictionary<ulong, ImageSource>();

        private readonly object _sync = new object();

        public ImageDataDispatcher()
        {
            var threadPoolSize = Environment.ProcessorCount;

            // A count of zero would start no worker, so at least one is started.
            threadPoolSize = threadPoolSize == 0 ? 1 : threadPoolSize;

            _threads = new Thread[threadPoolSize];
            for (int i = 0; i < threadPoolSize; i++)
            {
                var imageReceivedThread = new Thread(ImageReceivedThread_Callback);
                imageReceivedThread.Start();

                _threads[i] = imageReceivedThread;
            }

            // Fires at once and then every 40 ms, about 25 batches per second, on a thread-pool
            // thread, so ImageReceived handlers run off the UI thread.
            _timer = new Timer(Timer_Tick, null, 0, 40);
        }

        private void ImageReceivedThread_Callback()
        {
            // Wait(0) only tests the stop signal without blocking, so each worker keeps looping
            // until Dispose sets it.
            while (!_manualResetEvent.Wait(0))
            {
                Tuple<ulong, byte[]> arg = null;

                if (_imageBuffer.Count == 0)
                {
                    Thread.Sleep(1);
                }

                // Several workers race for the same item, so this may still find the queue empty;
                // arg then stays null and the loop goes round again.
                _imageBuffer.TryDequeue(out arg);

                if (arg != null && arg.Item2 != null)
                {
                    // A payload that fails to decode stores null under its RSN, and that null is
                    // delivered with the next batch.
                    _images[arg.Item1] = CreateImageFrom(arg.Item2);
                }
            }
        }

        public event EventHandler<ImageReceivedEventArgs> ImageReceived;

        public void ReadExpress(ExpressNode valueNode, ulong gadgetRsn)
        {
            if (valueNode != null)
            {
                var data = valueNode.GetValue<byte[]>();
                _imageBuffer.Enqueue(Tuple.Create<ulong, byte[]>(gadgetRsn, data));
            }
        }

        private void Timer_Tick(object a)
        {
            Dictionary<ulong, ImageSource> images = null;
            bool any = false;
            // Timer callbacks can overlap when one runs long; the lock keeps two ticks from
            // splitting one batch.
            lock (_sync) 
            {
                any = _images.Count > 0;
                if (any)
                {
                    images = new Dictionary<ulong, ImageSource>();
                    foreach (var key in _images.Keys)
                    {
                        ImageSource image;
                        if (_images.TryRemove(key, out image))
                        {
                            images[key] = image;
                        }
                    }
                }
            }

            if (images != null)
            {
                RaiseImageReceived(images);
            }
        }

        private void RaiseImageReceived(Dictionary<ulong, ImageSource> images)
        {
            if (ImageReceived != null)
            {
                ImageReceived(this, new ImageReceivedEventArgs(images));
            }
        }

        private ImageSource CreateImageFrom(byte[] data)
        {
            ImageSource image = null;

            // Payloads of two bytes or fewer are not decoded and yield null.
            if (data.Length > 2)
            {
                try
                {
                    using (var stream = new MemoryStream(data, 0, data.Length))
                    {
                        image = BitmapFrame.Create(
                            stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    }
                    // Freezing lets the image, built on a worker thread, be used from other
                    // threads such as the UI.
                    image.Freeze();
                }
                catch (Exception)
                {
                    image = null;
                }
            }

            return image;
        }

        public void Dispose()
        {
            _manualResetEvent.Set();

            foreach (var thread in _threads)
            {
                thread.Join();
            }

            _manualResetEvent.Dispose();
            _timer.Dispose();
        }

        public class ImageReceivedEventArgs : EventArgs 
        {
            public ImageReceivedEventArgs(Dictionary<ulong, ImageSource> images)
            {
                Images = images;
            }

            public Dictionary<ulong, ImageSource> Images { get; private set; }
        }
    }
}
