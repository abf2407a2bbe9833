/*
 * Hosts a panel proxy inside a page frame and keeps the frame's status indicators in step with the
 * kernel and its connector. The constructor subscribes to connector zone-map and property events
 * and to the kernel's firmware notice. Loading adapts the chrome to full-screen or frameless mode
 * and subscribes to user-setting and connection-message events, which unloading removes again.
 * Zone maps fill a host menu that can force a connection, redundancy changes are copied into
 * dependency properties, and the background is rebuilt by tinting a bundled JPEG with the panel
 * color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Lib;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.State;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote;

namespace vsmPanel.Presentation
{
	/// <summary>
	/// Interaction logic for PanelPage.xaml
	/// </summary>
	public partial class PanelPage : Page
	{
		public static readonly DependencyProperty ShowFirmwareAvailableMessageProperty = DependencyProperty.Register("ShowFirmwareAvailableMessage", typeof(bool), typeof(PanelPage), new FrameworkPropertyMetadata());
		public static readonly DependencyProperty ConnectionMessageProperty = DependencyProperty.Register("ConnectionMessage", typeof(String), typeof(PanelPage), new FrameworkPropertyMetadata());

		static readonly DependencyProperty RedundancyStateProperty = DependencyProperty.Register("RedundancyState", typeof(Connector.RedundancyStates), typeof(PanelPage));
		static readonly DependencyProperty RedundancyStateVisibilityProperty = DependencyProperty.Register("RedundancyStateVisibility", typeof(Visibility), typeof(PanelPage));
		static readonly DependencyProperty RedundancyStateDetailsProperty = DependencyProperty.Register("RedundancyStateDetails", typeof(String), typeof(PanelPage));
		static readonly DependencyProperty RedundancyStateDetailsVisibilityProperty = DependencyProperty.Register("RedundancyStateDetailsVisibility", typeof(Visibility), typeof(PanelPage));
		public static readonly DependencyProperty AbstractImageSourceProperty = DependencyProperty.Register("AbstractImageSource", typeof(ImageSource), typeof(PanelPage), new FrameworkPropertyMetadata());

		public PanelPage()
		{
			InitializeComponent();
			// Manual host selection is on in the server's domain or with -enablemanualhostselection.
			connectToButton.Visibility = RuntimeSettings.Instance.IsManualHostSelectionEnabled ? Visibility.Visible : Visibility.Collapsed;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			Kernel.Instance.Connector.ZoneMapReceived += Connector_ZoneMapReceived;
			ShowFirmwareAvailableMessage = false;
			Kernel.Instance.FirmwareAvailable += NotifyFirmwareAvailable;

			Kernel.Instance.Connector.PropertyChanged += Connector_PropertyChanged;
			// Placeholder shown until the connector first reports a RedundancyState change, which
			// replaces it with the connector's own details.
			SetValue(RedundancyStateDetailsProperty, "...waiting for zone map");
			SetValue(RedundancyStateDetailsVisibilityProperty, Visibility.Visible);

			// Builds the background once here; later rebuilds come from
			// UserSettings_PropertyChanged while the page is loaded.
			LoadAbstractImage();
		}

		public PanelProxy PanelProxy
		{
			// Yields null when the content control holds nothing or something other than a
			// PanelProxy, which Kernel_NewConnectionMessage checks for.
			get { return content.Content as PanelProxy; }
			set { content.Content = value; }
		}

		public Connector.RedundancyStates RedundancyState
		{
			get { return (Connector.RedundancyStates)GetValue(RedundancyStateProperty); }
			set { SetValue(RedundancyStateProperty, value); }
		}

		public Visibility RedundancyStateVisibility
		{
			get { return (Visibility)GetValue(RedundancyStateVisibilityProperty); }
			set { SetValue(RedundancyStateVisibilityProperty, value); }
		}

		public string RedundancyStateDetails
		{
			get { return (string)GetValue(RedundancyStateDetailsProperty); }
			set { SetValue(RedundancyStateDetailsProperty, value); }
		}

		public Visibility RedundancyStateDetailsVisibility
		{
			get { return (Visibility)GetValue(RedundancyStateDetailsVisibilityProperty); }
			set { SetValue(RedundancyStateDetailsVisibilityProperty, value); }
		}

		public bool ShowFirmwareAvailableMessage
		{
			get { return (bool)GetValue(ShowFirmwareAvailableMessageProperty); }
			set { SetValue(ShowFirmwareAvailableMessageProperty, value); }
		}

		public string ConnectionMessage
		{
			get { return (string)GetValue(ConnectionMessageProperty); }
			set { SetValue(ConnectionMessageProperty, value); }
		}

		public ImageSource AbstractImageSource
		{
			get { return (ImageSource)GetValue(AbstractImageSourceProperty); }
			set { SetValue(AbstractImageSourceProperty, value); }
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			UserSettings settings = UserSettings.Instance;

			// Windowed mode keeps the chrome declared in XAML untouched.
			if (settings.IsFullScreen || settings.IsFrameless)
			{
				Thickness zero = new Thickness(0);

				if (settings.IsFrameless)
				{
					// Frameless mode draws its own caption with a close button and a thin, square
					// black border.
					DockPanel.SetDock(captionBar, Dock.Top);
					captionCloseButton.Visibility = Visibility.Visible;

					outer.BorderBrush = Brushes.Black;
					outer.BorderThickness = new Thickness(1);
					inner.CornerRadius = new CornerRadius(0);
				}

				if (settings.IsFullScreen)
				{
					// Full screen removes the caption, inner frame, shadow and margins so the
					// content fills the screen.
					captionBar.Visibility = Visibility.Collapsed;
					inner.Margin = zero;
					inner.Visibility = Visibility.Collapsed;
					content.Margin = zero;
					shadow.Visibility = Visibility.Collapsed;
				}

				// Runs after the full-screen block, so with any opacity other than 1 the inner
				// frame ends up Hidden, which keeps its layout space, even where full screen had
				// collapsed it.
				if (RuntimeSettings.Instance.Opacity != 1)
				{
					inner.Visibility = Visibility.Hidden;
				}

				// The outer margin survives only when Aero is present and the page is not full
				// screen.
				if (!AeroGlassHelper.IsAeroPresent || (settings.IsFullScreen))
				{
					outer.Margin = zero;
				}
			}

			settings.PropertyChanged += UserSettings_PropertyChanged;

			Kernel.Instance.NewRemoteConnectionMessage += Kernel_NewConnectionMessage;
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UserSettings.Instance.PropertyChanged -= UserSettings_PropertyChanged;
			Kernel.Instance.NewRemoteConnectionMessage -= Kernel_NewConnectionMessage;
		}

		void Connector_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The state and its details are read from the connector together, only when
			// RedundancyState changes.
			if (e.PropertyName == "RedundancyState")
			{
				SetValue(RedundancyStateProperty, ((Connector)sender).RedundancyState);
				SetValue(RedundancyStateDetailsProperty, ((Connector)sender).RedundancyStateDetails);

				// The redundancy line is shown when the connector says so (a redundancy warning or
				// no redundancy); any other state hides it but keeps its layout space.
				if (((Connector)sender).RedundancyStateVisibility)
				{
					SetValue(RedundancyStateVisibilityProperty, Visibility.Visible);
					SetValue(RedundancyStateDetailsVisibilityProperty, Visibility.Visible);
				}
				else
				{
					SetValue(RedundancyStateVisibilityProperty, Visibility.Hidden);
					SetValue(RedundancyStateDetailsVisibilityProperty, Visibility.Hidden);
				}
			}
		}

		void Kernel_NewConnectionMessage(object sender, Kernel.NewRemoteConnectionMessageArgs e)
		{
			// Only messages for the panel this page shows are kept, matched by S101Identifier;
			// with no proxy hosted every message is dropped.
			if ((PanelProxy != null) && (e.S101Identifier == PanelProxy.S101Identifier))
			{
				ConnectionMessage = e.Message;
			}
		}

		void NotifyFirmwareAvailable(object sender, EventArgs e)
		{
			ShowFirmwareAvailableMessage = true;
			// Without this resource only the flag is set. Retargeting by name and then Begin(this)
			// makes the storyboard resolve firmwareAvailableButtonText in this page's name scope.
			Storyboard storyboard = TryFindResource("blinkingAnimation") as Storyboard;
			if (storyboard != null)
			{
				Storyboard.SetTargetName(storyboard, firmwareAvailableButtonText.Name);
				storyboard.Begin(this);
			}
		}

		void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this)?.Close();
		}

		void IdLink_Click(object sender, EventArgs e)
		{
			PanelEvents.RaiseRequestPanelNumberChangeEvent(this);
		}

		void ConnectToLink_Click(object sender, RoutedEventArgs e)
		{
			// The menu opens only once a zone map has supplied hosts; before that a click does
			// nothing.
			if (sender is Button button && button.ContextMenu != null)
			{
				ContextMenu menu = button.ContextMenu;
				var items = menu.Items;

				if (items != null && items.Count > 0)
				{
					menu.IsOpen = true;
				}
			}
		}

		void ConnectToMenu_Click(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is MenuItem item)
			{
				// Generated menu items carry a zone-map host as DataContext; only ZoneMember
				// values force a connection.
				if (item.DataContext is ZoneMember member)
				{
					Kernel.Instance.Connector.ForceConnect(member);
				}
			}
		}

		void Connector_ZoneMapReceived(object sender, Connector.ZoneMapReceivedArgs e)
		{
			// ItemsSource is set on the application dispatcher's thread, as WPF requires, whatever
			// thread raised the event; ToArray fixes the host list at that moment.
			Application.Current.Dispatcher.InvokeAsync(
				new Func<IEnumerable>(
					delegate
					{
						var hosts = e.ZoneMap.Hosts.ToArray();
						return connectToMenu.ItemsSource = hosts;
					}
				)
			);
		}

		void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ((e.PropertyName == "PanelColor") || (e.PropertyName == "IsAbstractBackgroundEnabled"))
			{
				LoadAbstractImage();
			}
		}

		void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
			Kernel kernel = Kernel.Instance;

			// Only a successful credential check grants the firmware-update permission and hides
			// the notice; a failed check leaves it showing.
			if (kernel.SecurityManager.ValidateLocalCredentials(true, new WindowInteropHelper(this.GetParentWindow()).Handle))
			{
				kernel.OnOperationPermitted(this, PermissonType.FirmwareUpdate);
				ShowFirmwareAvailableMessage = false;
			}
		}

		void LoadAbstractImage()
		{
			UserSettings settings = UserSettings.Instance;

			// With the abstract background off, null clears the image.
			if (settings.IsAbstractBackgroundEnabled)
			{
				Uri uri = new Uri("pack://application:,,,/vsmPanel;component/Resources/Background/AbstractSilverlight.jpg");

				Tools.Try(delegate { AbstractImageSource = LoadAbstractImage(uri, settings.PanelColor); });
			}
			else
			{
				AbstractImageSource = null;
			}
		}

		/// <summary>
		/// Scales the background color's channels by the pixel's ScR, ScG and ScB and gives every
		/// pixel the background's alpha. With background red 255 and ScR 0.3, red becomes 255 × 0.3
		/// + 0.5 = 77 after truncation to byte.
		/// </summary>
		unsafe ImageSource LoadAbstractImage(Uri uri, ColorArgb backgroundColor)
		{
			BitmapSource imageSource = BitmapFrame.Create(uri);
			PixelFormat format = imageSource.Format;

			// Other pixel sizes become Bgra32 so each pixel takes four bytes, as the pointer walk
			// assumes; a source already at 32 bits keeps its format.
			if (format.BitsPerPixel != 32)
			{
				format = PixelFormats.Bgra32;
				imageSource = new FormatConvertedBitmap(imageSource, format, null, 0);
			}

			int pixelCount = imageSource.PixelWidth * imageSource.PixelHeight;
			int bytesPerPixel = 4;
			// Rows are packed without padding: a 200 × 100 image needs 200 × 4 × 100 = 80,000
			// bytes.
			int rowBytes = bytesPerPixel * imageSource.PixelWidth;

			byte[] pixels = new byte[rowBytes * imageSource.PixelHeight];

			imageSource.CopyPixels(pixels, rowBytes, 0);

			fixed (byte* pbPixels = pixels)
			{
				ColorArgb* pPixel = (ColorArgb*)pbPixels;

				for (int index = 0; index < pixelCount; ++index)
				{
					(*pPixel).A = backgroundColor.A;
					(*pPixel).R = (byte)((backgroundColor.R * pPixel->ScR) + 0.5);
					(*pPixel).G = (byte)((backgroundColor.G * pPixel->ScG) + 0.5);
					(*pPixel).B = (byte)((backgroundColor.B * pPixel->ScB) + 0.5);

					++pPixel;
				}
			}

			// Matches the source's size, DPI and format so the rewritten buffer and stride fit.
			WriteableBitmap backgroundBitmap = new WriteableBitmap(imageSource.PixelWidth, imageSource.PixelHeight, imageSource.DpiX, imageSource.DpiY, format, null);

			backgroundBitmap.WritePixels(new Int32Rect(0, 0, imageSource.PixelWidth, imageSource.PixelHeight), pixels, rowBytes, 0);

			backgroundBitmap.Freeze();

			// ".jp" matches both .jpg and .jpeg; converting to Rgb24 discards alpha entirely.
			if (Path.GetExtension(uri.Segments.Last()).Contains(".jp")) // some JPG images create colors whose alpha is incorrect
			{
				FormatConvertedBitmap c = new FormatConvertedBitmap(backgroundBitmap, PixelFormats.Rgb24, null, 0);
				c.Freeze();
				return c;
			}

			return backgroundBitmap;
		}
	}
}
