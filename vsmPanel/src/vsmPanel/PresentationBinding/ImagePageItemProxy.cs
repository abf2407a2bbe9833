/*
 * Loads an image page item's picture from a resource. Setting a resource with a non-zero
 * identifier asks the kernel for its data, and the data comes back as a stream through
 * ConsumeResource, which decodes it into Image on the WPF dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;

using vsmPanel.Core;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding;

public partial class ImagePageItemProxy : ImagePageItem, IResourceSink
{
    internal ImagePageItemProxy(ProxyFactory factory, PanelProxy panel) : base(factory, panel)
    {
        _isStream = false;
    }

    [ObservableProperty]
    private bool _isStream;

    public ImageSource? Image
    {
        get { return _image; }
        private set { SetProperty(ref _image, value); }
    }
    private ImageSource? _image;

    public bool HasResource =>
        ImageResource != null && ImageResource.Identifier != 0;

    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "ImageResource")
        {
            if (HasResource)
            {
                var resource = ImageResource!;
                Kernel.Instance.EnquireResource(resource.Identifier, resource.Timestamp, this);
            }
        }
        base.OnPropertyChanged(e);
    }

    void IResourceSink.ConsumeResource(int resourceId, Stream rawDataStream)
    {
        // The data is copied before the dispatcher call, because decoding runs later and must not
        // depend on the caller's stream.
        var memStream = new MemoryStream();
        rawDataStream.CopyTo(memStream);

        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            try
            {
                memStream.Seek(0, SeekOrigin.Begin);
                // OnLoad reads all pixels now, so the memory stream is not needed afterwards;
                // Freeze makes the bitmap read-only and usable from other threads. A decode
                // failure leaves the previous image in place.
                Image = BitmapFrame.Create(memStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                Image.Freeze();
            }
            catch (Exception)
            {
            }
        });

        /* Reset */
        IsStream = false;
    }
}
