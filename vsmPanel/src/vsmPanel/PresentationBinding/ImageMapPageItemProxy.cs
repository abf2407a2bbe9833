/*
 * Shows a clickable image map on a panel and mirrors the state of the panel's buttons onto its
 * regions. When the item changes and no image is loaded yet, it asks the kernel for the map
 * resource, or loads directly when there is none. Resource data arrives through ConsumeResource,
 * which hands it to LoadImageMap on the UI dispatcher. LoadImageMap reads a zip package or a local
 * folder into an image, fill colours and regions, groups the regions by button index and copies
 * the current button states onto them. Each later panel change copies the button states again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Lib.Annotations;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Controls.Wpf;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Xml;
using vsmPanel.Services;

namespace vsmPanel.PresentationBinding
{
    public class ImageMapPageItemProxy : ImageMapPageItem, IResourceSink
    {
        /// <summary>
        /// Uninitialized is the starting value and is restored when a new map is assigned; Loading
        /// is set when a load starts, and Loaded or Error when it ends.
        /// </summary>
        public enum ImageMapState
        {
            Uninitialized,
            Error,
            Loading,
            Loaded
        }

        private readonly ObservableCollectionEx<ImageMapRegion> _regions =
            new ObservableCollectionEx<ImageMapRegion>();

        /// <summary>
        /// Regions grouped by ButtonIndex, so every region linked to one button follows that
        /// button's state; null until a map has loaded.
        /// </summary>
        private IDictionary<int, IGrouping<int, ImageMapRegion>> _regionsByButtonIndex;

        private ImageMapState _state;
        private string _errorMessage;
        private ImageSource _image;
        private ColorArgb _hilightFillColor;
        private ColorArgb _selectedFillColor;

        public ImageMapState State { get { return _state; } private set { SetProperty(ref _state, value); } }
        public string ErrorMessage { get { return _errorMessage; } private set { SetProperty(ref _errorMessage, value); } }
        public ImageSource Image { get { return _image; } private set { SetProperty(ref _image, value); } }
        public ColorArgb HilightFillColor { get { return _hilightFillColor; } private set { SetProperty(ref _hilightFillColor, value); } }
        public ColorArgb SelectedFillColor { get { return _selectedFillColor; } private set { SetProperty(ref _selectedFillColor, value); } }

        public IEnumerable<ImageMapRegion> Regions { get { return _regions; } }

        /// <summary>
        /// An identifier of 0 counts as no resource, and the map is then loaded from the
        /// connector's folder or the local folder instead.
        /// </summary>
        public bool HasResource { get { return MapResource != null && MapResource.Identifier != 0; } }

        internal ImageMapPageItemProxy(ProxyFactory factory, PanelProxy panel) : base(factory, panel)
        {
            // Button states can change after loading, so each panel change copies them onto the
            // regions again; before a load this does nothing because no regions are grouped yet.
            panel.Changed += (_, _) => ReadButtonStates(panel);
        }

        protected override void OnChanged(NotifyChangedEventArgs e)
        {
            base.OnChanged(e);

            // Only load the image map if it hasn't been loaded yet.
            if (Image == null)
            {
                // Image also stays null after a failed load or a map without an image, so each
                // later change notification tries to load again.
                if (HasResource)
                {
                    Kernel.Instance.EnquireResource(MapResource.Identifier, MapResource.Timestamp, this);
                }
                else
                {
                    LoadImageMap(null);
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Clearing Image before the base raises the change makes the next OnChanged load
                // the new map, and listeners already see the reset state.
                case nameof(MapResource):
                case nameof(MapIdentifier):
                    // Reset the state when a new image map is populated
                    Image = null;
                    State = ImageMapState.Uninitialized;
                    break;
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Collects the results of one load so the bindable properties are only set once the whole
        /// load has succeeded.
        /// </summary>
        private class ImageMapConfig
        {
            public IEnumerable<ImageMapRegion> Regions { get; set; }
            public ColorArgb SelectedFillColor { get; set; }
            public ColorArgb HilightFillColor { get; set; }
            public ImageSource Image { get; set; }
            public string ErrorMessage { get; set; }
        }

        private void LoadImageMap(Stream resourceStream)
        {
            // ReadButtonStates needs a PanelProxy; without one nothing is loaded and State is left
            // unchanged.
            if (Panel is not PanelProxy panelProxy)
            {
                return;
            }

            var kernel = Kernel.Instance;
            var identifier = MapIdentifier;
            State = ImageMapState.Loading;
            var imageMap = new ImageMapConfig();
            try
            {
                var resourcePath = kernel.Connector.ActiveHostResourceFolder;

                // Sources in order: a stream from the kernel, then the file named by MapIdentifier
                // in the active host's resource folder, then the ImageMap folder under the startup
                // path with an Image.* file and Config.xml.
                if (resourceStream != null)
                {
                    LoadRemoteImageMap(resourceStream, imageMap);
                }
                else
                    if (resourcePath.IsVisible() && identifier.IsVisible())
                    {
                        LoadRemoteImageMap(resourcePath + @"\" + identifier, imageMap);
                    }
                    else
                    {
                        var path = Tools.StartupPath + @"\ImageMap";
                        var configFile = path + @"\Config.xml";

                        LoadLocalImage(path, imageMap);
                        LoadLocalConfig(configFile, imageMap);
                    }
            }
            catch (Exception x)
            {
                // Any exception, such as a missing image.png entry, a missing local folder or
                // config, or bad XML, becomes the error message and leaves the earlier regions and
                // colours in place.
                Log.Write("Could not load image map: {0}", x.Message);
                imageMap.ErrorMessage = x.Message;
            }

            if (imageMap.ErrorMessage != null)
            {
                State = ImageMapState.Error;
                ErrorMessage = imageMap.ErrorMessage;
            }
            else
            {
                Image = imageMap.Image;
                HilightFillColor = imageMap.HilightFillColor;
                SelectedFillColor = imageMap.SelectedFillColor;
                // Regions are replaced rather than merged, and the button lookup is rebuilt from
                // the new list.
                _regions.Clear();
                if (imageMap.Regions != null)
                {
                    _regions.AddRange(imageMap.Regions);
                }
                // Several regions can share a button index; the dictionary maps each index to all
                // of them.
                _regionsByButtonIndex = Regions
                    .GroupBy(region => region.ButtonIndex)
                    .Select(indexGroup => indexGroup)
                    .ToDictionary(indexGroup => indexGroup.Key);

                // Done before State turns Loaded, so the regions already carry current button
                // states when views react to Loaded.
                ReadButtonStates(panelProxy);

                State = ImageMapState.Loaded;
            }
        }

        /// <summary>
        /// The package must contain image.png, or GetEntry returns null and opening it throws;
        /// config.xml is optional. The image is copied into a seekable memory stream and decoded
        /// with OnLoad, so it does not depend on the zip stream after the archive is disposed.
        /// </summary>
        private static void LoadRemoteImageMap(Stream packageStream, ImageMapConfig imageMap)
        {
            using (var archive = new ZipArchive(packageStream))
            {
                var stream = new MemoryStream();

                var imageEntry = archive.GetEntry("image.png");
                imageEntry.Open().CopyTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                imageMap.Image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                var configEntry = archive.GetEntry("config.xml");
                if (configEntry != null)
                {
                    LoadConfig(configEntry.Open(), imageMap);
                }
            }
        }

        private static void LoadRemoteImageMap(byte[] packageBuffer, ImageMapConfig imageMap)
        {
            using (var imageMapStream = new MemoryStream(packageBuffer, false))
            {
                LoadRemoteImageMap(imageMapStream, imageMap);
            }
        }

        private static void LoadRemoteImageMap(string remoteFilePath, ImageMapConfig imageMap)
        {
            using (var imageMapStream = FileCache.CacheFile(remoteFilePath))
            {
                LoadRemoteImageMap(imageMapStream, imageMap);
            }
        }

        private static void LoadLocalImage(string basePath, ImageMapConfig imageMap)
        {
            // The first file named Image with any extension is used; with none, Image stays null
            // and no error is recorded.
            var imageFileName = Directory.GetFiles(basePath, "Image.*").FirstOrDefault();
            if (imageFileName != null)
            {
                var imageFileInfo = new FileInfo(imageFileName);
                using (var stream = imageFileInfo.OpenRead())
                {
                    imageMap.Image = BitmapFrame.Create(
                        stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
        }

        private static void LoadLocalConfig(string configFile, ImageMapConfig imageMap)
        {
            // FileMode.Open throws when Config.xml is missing, which LoadImageMap reports as an
            // error.
            using (var stream = new FileStream(configFile, FileMode.Open, FileAccess.Read))
            {
                LoadConfig(stream, imageMap);
            }
        }

        private static void LoadConfig(Stream xmlStream, ImageMapConfig imageMap)
        {
            XElement xml;
            using (var reader = new StreamReader(xmlStream))
            {
                xml = XElement.Load(reader);
            }

            if (xml != null)
            {
                var regions = new List<ImageMapRegion>();
                var defaultActiveColor = xml.Child("Properties").Child("ActiveFillColor").Value<ColorArgb>(ColorArgb.Empty)
                    .NewAlpha(128);

                var regionsContainer = xml.Element("ImageRegions");
                if (regionsContainer != null)
                {
                    foreach (var xregion in regionsContainer.Elements("ImageRegion"))
                    {
                        regions.Add(LoadRegion(xregion, defaultActiveColor));
                    }
                }

                // Highlight and selection fills default to white and, like the active colour, are
                // given a fixed alpha through NewAlpha.
                imageMap.HilightFillColor = xml.Child("Properties").Child("HilightFillColor").Value<ColorArgb>(ColorArgb.White)
                    .NewAlpha(64);
                imageMap.SelectedFillColor = xml.Child("Properties").Child("SelectedFillColor").Value<ColorArgb>(ColorArgb.White)
                    .NewAlpha(64);
                imageMap.Regions = regions;
            }
        }

        private static ImageMapRegion LoadRegion(XElement xml, ColorArgb defaultActiveColor)
        {
            var buttonIndex = xml.Child("Button").Value(0);
            var activeColor = xml.Child("ActiveColor").Value(defaultActiveColor);
            var clickable = xml.Child("IsClickable").Value(true);
            var buttonContentVisible = xml.Child("IsButtonContentVisible").Value(false);
            // The setting is a percentage turned into a 0 to 1 fraction: 50 gives 0.5, 80 gives
            // 0.8.
            var backgroundOpacity = xml.Child("BackgroundOpacity").Value(50) / 100.0;
            var points = new List<DoublePoint>();
            var pointsContainer = xml.Element("Points");

            if (pointsContainer != null)
            {
                foreach (var xpoint in pointsContainer.Elements("Point"))
                {
                    double x = xpoint.Attrib("X").Value(0.0);
                    double y = xpoint.Attrib("Y").Value(0.0);

                    points.Add(new DoublePoint(x, y));
                }
            }

            return new ImageMapRegion(buttonIndex, activeColor, clickable, buttonContentVisible,
                backgroundOpacity, points);
        }

        private void ReadButtonStates(PanelProxy panelProxy)
        {
            // Nothing to update until a map with at least one region has loaded.
            if (_regionsByButtonIndex != null && _regionsByButtonIndex.Any())
            {
                // Get all 'PanelButtonProxy' instances in the 'Panel' instance, loop
                // through them and see if each of them is associated with one of the
                // assigned shapes (determined via index).
                var buttonProxyGroups =
                    panelProxy.Children
                        .Select(proxy => new { proxy, buttonProxy = proxy as PanelButtonProxy })
                        .Where(a => a.buttonProxy != null)
                        .Select(a => a.buttonProxy);

                // Buttons whose index has no region are skipped, and regions without a matching
                // button keep their last state.
                foreach (var buttonProxy in buttonProxyGroups)
                {
                    int buttonIndex = buttonProxy.ButtonIndex;
                    var maybeRegionGroup = _regionsByButtonIndex.TryGetValue(buttonIndex);

                    if (maybeRegionGroup.HasValue)
                    {
                        foreach (var region in maybeRegionGroup.Value)
                        {
                            // A region is active when the button's ViewState has any of the
                            // ActiveOrSelectedOrHighlight bits, and selected when it has the
                            // Pending bit.
                            region.IsActive = (buttonProxy.ViewState &
                                ButtonViewState.ActiveOrSelectedOrHighlight) != 0;
                            region.IsSelected = (buttonProxy.ViewState &
                                ButtonViewState.Pending) != 0;
                            // Label, picture and current foreground colour are copied on every
                            // pass, not only when the state bits change.
                            region.Label = buttonProxy.Label;
                            region.PictureImageSource = buttonProxy.PictureImageSource;
                            region.ForegroundColor = buttonProxy.CurrentForegroundColor;
                        }
                    }
                }
            }
        }

        void IResourceSink.ConsumeResource(int resourceId, Stream rawDataStream)
        {
            // The data is copied first so the load does not depend on rawDataStream once this
            // method returns.
            var memStream = new MemoryStream();
            rawDataStream.CopyTo(memStream);

            // LoadImageMap sets bindable properties, so it runs on the application's dispatcher;
            // InvokeAsync queues it without waiting.
            Application.Current.Dispatcher.InvokeAsync(() => LoadImageMap(memStream));
        }
    }
}
